/*
 * Implements a yes/no confirmation menu entry: left picks yes, right picks no, and enter acts on
 * the pick. Acting either hands a message to the parent menu or switches the menu's depth.
 * Construction also adds the question to the menu as a non-selectable text item. The selection
 * starts at no, since the flag defaults to false.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public class cMenuItem_YesNo : cMenuItem
    {
        private string returnMessageNO;
        private cMenuItem.ReturnType returnTypeNO;

        private bool currentSelection;

        public cMenuItem_YesNo( int GUID, cMenu parentMenu, int menuDepth, string question,
                                ReturnType returnTypeYES, string returnMsgYES,
                                ReturnType returnTypeNO, string returnMsgNO )
            : base( GUID, parentMenu, menuDepth )
        {
            menuEntry = question;
            _returnMessage = returnMsgYES;
            _returnType = returnTypeYES;
            returnMessageNO = returnMsgNO;
            this.returnTypeNO = returnTypeNO;

            _itemClass = MenuItemClass.yesNo;
            menuRef.addItem( new cMenuItem_BasicText( menuRef.GUIDcount, menuRef, menuDepth, question, cMenuItem.ReturnType.nonSelectable,
                "" ) );
        }

        public override void leftInput()
        {
            currentSelection = true;
        }

        public override void rightInput()
        {
            currentSelection = false;
        }

        public override void enterInput()
        {
            switch( currentSelection )
            {
                case false:
                    switch( returnTypeNO )
                    {
                        case ReturnType.normal:
                            menuRef.returnMessage = returnMessageNO;
                            break;
                        default:
                            // Any return type other than normal treats the message as a depth
                            // number. It must parse as a 16-bit integer, for example "2", or
                            // Convert.ToInt16 throws.
                            menuRef.changeDepth( Convert.ToInt16( returnMessageNO ), false );
                            break;
                    }
                    break;
                case true:
                    switch( returnType )
                    {
                        case ReturnType.normal:
                            menuRef.returnMessage = returnMessage;
                            break;
                        default:
                            menuRef.changeDepth( Convert.ToInt16( returnMessage ), false );
                            break;
                    }
                    break;
            }
        }

        public override string getTextToDisplay( bool selected, out float positionOffset )
        {
            // The pair is centred by half the measured width of the combined label, whichever
            // option is shown.
            positionOffset = menuRef.baseFont.MeasureString( "  Yes   No  " ).X / 2;

            switch( currentSelection )
            {
                // With selected true the current choice is returned, otherwise the other option.
                // Both strings keep a leading newline and padding, so Yes and No land in separate
                // columns.
                case false:
                    if( !selected )
                        return "\n  Yes       ";
                    return "\n        No  ";
                case true:
                    if( !selected )
                        return "\n        No  ";
                    return "\n  Yes       ";
            }
            return "";
        }
    }
}
