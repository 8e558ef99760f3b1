/*
 * Menu item that cycles through a fixed list of option labels and reports the return message
 * paired with the current label. The label is shown after the entry name and padding spaces,
 * between angle brackets. The constructor lines its brackets up with those of the first selection
 * item at the same menu depth by measuring text in the menu's font. Left, right and enter change
 * the choice and rebuild a cached string, which getTextToDisplay hands back; up and down pass the
 * selection to linked items.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Text;

namespace GameMachine
{
    /// <summary>
    /// the Selection type menu item
    /// </summary>
    public class cMenuItem_Selection : cMenuItem
    {
        // constant inner words
        private const string emptyString = "";

        /// <summary>
        /// Option labels. returnMessages is indexed in parallel, so it needs at least as many
        /// entries as this list.
        /// </summary>
        private List<string> selections;
        /// <summary>
        /// strings to link with a return NewState of the game to apply
        /// </summary>
        List<string> returnMessages;

        /// <summary>
        /// the index of which option is chosen (in the list)
        /// </summary>
        int selectedIndex;
        /// <summary>
        /// the number of spaces between the menu item name and the option
        /// </summary>
        private short spacesCount;
        /// <summary>
        /// the spaces inserted between menu entry and options
        /// </summary>
        private string spacer = emptyString;

        /// <summary>
        /// the string containing what to write
        /// </summary>
        private StringBuilder SB = new StringBuilder();

        /// <summary>
        /// Brackets around the current label. The constructor also searches another item's text for
        /// selector_L to find where its options begin.
        /// </summary>
        private char selector_L = '<';
        private char selector_R = '>';

        private string returnString = emptyString;

        public cMenuItem_Selection(int GUID, cMenu parentMenu, int menuDepth, string menuEntry, string[] elements, string[] returnMessages, short spaces)
            : base(GUID, parentMenu, menuDepth)
        {
            this.menuEntry = menuEntry;
            this.selections = elements.ToList();
            this.returnMessages = returnMessages.ToList();
            _returnType = ReturnType.normal;
            // An empty returnMessages array throws here; the first option starts selected.
            _returnMessage = this.returnMessages[0];
            this.spacesCount = spaces;
            _itemClass = MenuItemClass.selection;

            cMenuItem_Selection firstSelectionElement;
            // Alignment: measure the first selection item's text up to its '<', then pad this
            // entry with spaces until it is at least as wide. The result replaces the spaces
            // argument.
            firstSelectionElement = (cMenuItem_Selection)parentMenu.getFirstElementOfType(MenuItemClass.selection, menuDepth);
            if (firstSelectionElement != null)
            {
                float posOffset;
                // If that item is currently selected, getTextToDisplay(false, ...) returns an
                // empty string. The target width is then zero and no padding is added.
                string firstElementToDisplay = firstSelectionElement.getTextToDisplay(false, out posOffset);
                int selectionMarkerIndex = 0;
                for (; selectionMarkerIndex < firstElementToDisplay.Length && firstElementToDisplay[selectionMarkerIndex] != selector_L; selectionMarkerIndex++)
                {
                }
                // adjust the spaces to that of the first selection item added in the menu
                if (selectionMarkerIndex >= 0)
                {
                    string subStr = firstElementToDisplay.Substring(0, selectionMarkerIndex);
                    float targetSize = parentMenu.baseFont.MeasureString(subStr).X;
                    StringBuilder tempSB = new StringBuilder();
                    tempSB.Append(menuEntry);
                    this.spacesCount = 0;
                    // Adds one space per pass and remeasures the whole string. For example, with a
                    // 60 px target and 'Music' at 45 px, spaces are added until 'Music' plus
                    // spaces reaches 60 px or more.
                    while ((parentMenu.baseFont.MeasureString(tempSB.ToString()).X) < targetSize)
                    {
                        this.spacesCount++;
                        tempSB.Length = 0;
                        tempSB.Append(menuEntry);
                        
                        for (selectionMarkerIndex = 0; selectionMarkerIndex < this.spacesCount; selectionMarkerIndex++)
                        {
                            tempSB.Append(" ");
                        }
                    }
                }
            }
            for (int i = 0; i < spacesCount; i++)
            {
                spacer += " ";
            }
            rebuildString();
        }

        public override void leftInput()
        {
            if (selectedIndex > 0)
            {
                selectedIndex--;
            }
            else
            {
                // At the first option the choice wraps to the last only when there are exactly two
                // options; with three or more it stays put.
                if (selections.Count == 2)
                    selectedIndex = 1;
            }
            _returnMessage = returnMessages[selectedIndex];
            rebuildString();
        }

        public override void rightInput()
        {
            if (selectedIndex < selections.Count - 1)
            {
                selectedIndex++;
            }
            else
            {
                if (selections.Count == 2)
                    selectedIndex = 0;
            }
            _returnMessage = returnMessages[selectedIndex];
            rebuildString();
        }

        /// <summary>
        /// Enter steps forward like right input.
        /// </summary>
        public override void enterInput()
        {
            if (selectedIndex < selections.Count - 1)
            {
                selectedIndex++;
            }
            else
            {
                if (selections.Count == 2)
                    selectedIndex = 0;
            }
            _returnMessage = returnMessages[selectedIndex];
            rebuildString();
        }

        public override void upInput()
        {
            menuRef.selectedItem = upLink;
        }

        public override void downInput()
        {
            menuRef.selectedItem = downLink;
        }

        /// <summary>
        /// Setting the state of the item according to the return message shown
        /// </summary>
        /// <param name="returnMessage"></param>
        public void setSelection(string returnMessage)
        {
            bool found = false;
            // Only the first matching message is applied. With no match the current choice is
            // kept, but the string is rebuilt anyway.
            for (int i = 0; i < selections.Count && !found; i++)
            {
                if (returnMessages[i] == returnMessage)
                {
                    found = true;
                    selectedIndex = i;
                    _returnMessage = returnMessages[selectedIndex];
                }
            }

            rebuildString();
        }

        /// <summary>
        /// Rebuilds the string to show on the menu upon a choice change
        /// </summary>
        private void rebuildString()
        {
            SB.Length = 0;
            SB.Append(menuEntry);
            SB.Append(spacer);
            SB.Append(selector_L);
            SB.Append(selections[selectedIndex]);
            SB.Append(selector_R);
            returnString = SB.ToString();
        }

        public override string getTextToDisplay(bool selected, out float positionOffset)
        {
            // While this item is the selected one, a request for the unselected form gets an empty
            // string and zero offset.
            if (!selected && currentlySelected)
            {
                positionOffset = 0;
                return emptyString;
            }

            // The offset is half the menu width less 20; for example, a 400 px wide menu area
            // gives 180.
            positionOffset = menuRef.menuArea.Width / 2 - 20;
            return returnString;
        }
    }
}
