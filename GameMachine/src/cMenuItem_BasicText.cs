using System;
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace GameMachine
{
    public class cMenuItem_BasicText : cMenuItem
    {
        private const string emptyString = "";
        public cMenuItem_BasicText(int GUID, cMenu parentMenu, int menuDepth, string text, ReturnType returnType, string returnMsg)
            : base(GUID, parentMenu, menuDepth)
        {
            this.menuEntry = text;
            this._returnMessage = returnMsg; this._returnType = returnType;
            this._itemClass = MenuItemClass.basicText;
        }
        #region INPUT METHODS
        public override void upInput()
        {
            // A missing link leaves the menu with no selected item, so each entry must be linked
            // or its key left unused.
            menuRef.selectedItem = upLink;
        }

        public override void downInput()
        {
            menuRef.selectedItem = downLink;
        }
        public override void enterInput()
        {
            if (this.returnType == ReturnType.normal)
                menuRef.returnMessage = this.returnMessage;
            // A non-selectable item does nothing on enter.
            else if (this.returnType == ReturnType.menuDepth)
            {
                // The return message must parse as a 16-bit integer, or Convert.ToInt16 throws
                // FormatException or OverflowException.
                menuRef.returnMessage = emptyString; //Unfortunately, cast the type elemnt to return to an integer; since we're passing the new menu depth to go,
                //the user should alwasy know where the menu depth is strored, since it can happen the user go more in depth, going back on same another page.
                menuRef.changeDepth(System.Convert.ToInt16(this.returnMessage), false);
            }
        }
        #endregion
        public override string getTextToDisplay(bool selected, out float positionOffset)
        {
            //If not selected and this menu entry is selected. print nulla. This make sure we don't print useless callEntry entries.
            if (!selected && this.currentlySelected)
            {
                positionOffset = 0;
                return emptyString;
            }
            // Scale the position to take into account the aligned mode.
            if (menuRef.alignment == cMenu.MenuAlignment.center)
            {
                // For centred text the offset is half the measured width; a 200-pixel-wide entry
                // gives 100.
                positionOffset = menuRef.baseFont.MeasureString(menuEntry).X / 2;
            }
            else//means is left aligned
                positionOffset = menuRef.menuArea.Width * 0.5f;
            return menuEntry;
        }
    }
}
