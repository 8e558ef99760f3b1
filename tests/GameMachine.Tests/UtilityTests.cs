/*
 * Unit tests for the cBlinker timer, the linked cells of cBooleanMatrix, and the random and
 * int-conversion helpers of GM_Utils.
 */
using GameMachine;
using Xunit;

public class UtilityTests
{
    [Fact]
    public void BlinkerFlipsAtItsIntervalAndDropsTheRest()
    {
        // Interval 100: 60 does not flip it, and 120 flips it once and resets the count to 0
        // rather than carrying 20.
        var blinker = new cBlinker(100);
        blinker.update(60);
        Assert.False(blinker.Status);
        blinker.update(60);
        Assert.True(blinker.Status);
        Assert.Equal(0, blinker.Count);
        blinker.update(100);
        Assert.False(blinker.Status);
    }

    [Fact]
    public void BooleanMatrixIsIndexedByXThenYAndLinksNeighbours()
    {
        // Three columns by two rows, addressed (x, y). Cells link to their neighbours, and the
        // links at the grid's border are null.
        var matrix = new cBooleanMatrix(3, 2, false);
        matrix.setState(2, 1, true);
        Assert.True(matrix.getState(2, 1));
        Assert.False(matrix.getState(1, 1));

        var corner = matrix.getElement(0, 0);
        Assert.Null(corner.up);
        Assert.Null(corner.left);
        Assert.Same(matrix.getElement(1, 0), corner.right);
        Assert.Same(matrix.getElement(0, 1), corner.down);
        Assert.True(matrix.getElement(2, 0).down.state);
        Assert.Null(matrix.getElement(2, 1).right);
    }

    [Fact]
    public void RandomBoolIsStableForASeedAndMostlyFalse()
    {
        int trues = 0;
        // Over 1000 seeds the same seed always gives the same bool, and between 30% and 50% of the
        // results are true.
        for (int seed = 0; seed < 1000; seed++)
        {
            Assert.Equal(GM_Utils.generateRandomBool(seed), GM_Utils.generateRandomBool(seed));
            trues += GM_Utils.convertBoolToInt(GM_Utils.generateRandomBool(seed));
        }
        Assert.InRange(trues, 300, 500);
        Assert.Equal(0, GM_Utils.convertBoolToInt(false));
    }
}
