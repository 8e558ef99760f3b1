/*
 * Answers the yes/no message box by typing into Console.In. The answer helper swaps in a string
 * reader and puts the process's own reader back in a finally block, even when showing the box
 * throws.
 */
using System;
using System.IO;
using GameMachine;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// Console input is the process's: these run apart from the other tests that read it.
[Collection("Console")]
public class MessageBoxTests
{
    static bool answer(string input, bool failureResult)
    {
        TextReader original = Console.In;
        Console.SetIn(new StringReader(input));
        try
        {
            var box = new cXboxMessageBox_YesNo("Quit", "Leave the game?", MessageBoxIcon.Alert, failureResult);
            return box.getResult(box.show());
        }
        finally
        {
            Console.SetIn(original);
        }
    }

    [Fact]
    public void YesNoBoxReadsTheChosenButton()
    {
        // Button 0 gives true. Button 1, an empty line, an unknown button 7 and no input at all
        // all give false, even though the failure value is true.
        Assert.True(answer("0\n", false));
        Assert.False(answer("1\n", true));
        Assert.False(answer("\n", true));
        Assert.False(answer("7\n", true));
        Assert.False(answer("", true));
    }

    [Fact]
    public void BoxNeverShownGivesTheFailureValue()
    {
        var box = new cXboxMessageBox_YesNo("Quit", "Leave the game?", MessageBoxIcon.None, true);
        // getResult on null, a box that was never shown, returns the failure value.
        Assert.True(box.getResult(null));
    }
}
