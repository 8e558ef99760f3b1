/*
 * A menu entry that shows a multi-line message with a single Ok choice. The constructor adds each
 * line of the message as a non-selectable text item at the popup's own depth, and pressing enter
 * acts as back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
namespace GameMachine
{
    public class cMenuItem_OKPopup : cMenuItem
    {
        public cMenuItem_OKPopup(int GUID, cMenu parentMenu, int menuDepth, string message)
            : base(GUID, parentMenu, menuDepth)
        {
            menuEntry = message;
            _returnMessage = "";
            _returnType = ReturnType.menuDepth;
            string[] parsedMessage = message.Split('\n');
            for (int i = 0; i < parsedMessage.Length; i++)
            {
                // Each line takes the menu's current GUIDcount, which addItem then advances.
                menuRef.addItem(new cMenuItem_BasicText(menuRef.GUIDcount, menuRef, menuDepth,
                    parsedMessage[i], ReturnType.nonSelectable, ""));
            }
        }

        public override void enterInput()
        {
            menuRef.applyInput(cMenu.MenuInput.back);
        }

        public override string getTextToDisplay(bool selected, out float positionOffset)
        {
            // The offset is always half the width of "Ok", so the selected Ok is centered, while
            // the unselected form draws nothing.
            positionOffset = menuRef.baseFont.MeasureString("Ok").X / 2;
            if (selected)
            {
                return "Ok";
            }
            return "";
        }
    }
}
