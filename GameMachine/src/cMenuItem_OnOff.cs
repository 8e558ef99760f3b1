/*
 * Implements a menu entry that holds an on/off flag. Left, right and enter input all flip the flag
 * and record "on" or "off" as the return message. Up and down move the parent menu's selection
 * along the item's links, and the display text appends the current state.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public class cMenuItem_OnOff : cMenuItem
    {
        private bool on = true;

        public cMenuItem_OnOff( int GUID, cMenu parentMenu, int menuDepth, string menuEntry )
            : base( GUID, parentMenu, menuDepth )
        {
            this.menuEntry = menuEntry;
            _returnType = cMenuItem.ReturnType.normal;
        }

        public override void leftInput()
        {
            if( on )
            {
                on = false;
                // _returnMessage changes only here. After setSelection it still holds the text
                // from the last toggle, or its earlier value if there was none.
                _returnMessage = "off";
            }
            else
            {
                on = true;
                _returnMessage = "on";
            }
        }

        public override void rightInput()
        {
            leftInput();
        }

        public override void enterInput()
        {
            leftInput();
        }

        public override void upInput()
        {
            menuRef.selectedItem = upLink;
        }

        public override void downInput()
        {
            menuRef.selectedItem = downLink;
        }

        public bool getSelection()
        {
            return on;
        }

        public void setSelection( bool on )
        {
            this.on = on;
        }

        public override string getTextToDisplay( bool selected, out float positionOffset )
        {
            if( !selected
                && currentlySelected )
            {
                positionOffset = 0;
                return "";
            }

            // The offset is half the menu area width minus 20, so an 800-wide area gives 380.
            positionOffset = (menuRef.menuArea.Width / 2) - 20;
            if( on )
                return menuEntry + "           < ON >";
            return menuEntry + "           < OFF >";
        }
    }
}
