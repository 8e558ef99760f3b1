using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
#region Internal References
using GameMachine;
#endregion
namespace GameMachine
{
    /// <summary>
    /// Base for one menu entry: a node linked up and down to its neighbours, which moves the
    /// selection or sets the reply of the owning menu.
    /// </summary>
    public abstract class cMenuItem
    {
        #region Menu Item Declaration
        public enum ReturnType
        {
            normal,
            /// <summary>
            /// With menuDepth the return message holds the target depth as a number, not text shown
            /// to the player.
            /// </summary>
            menuDepth,
            nonSelectable
        }
        public enum MenuItemClass
        {
            basicText,
            yesNo,
            selection,
        }
        #endregion
        #region VARIABLES DECLARATION
        protected ReturnType _returnType;
        protected string _returnMessage;
        protected cMenu menuRef;
        protected int _GUID;
        protected MenuItemClass _itemClass;
        protected int _depth;
        //This tells whenever the item is currently selected. Useful for visual presentation of selection.
        protected bool currentlySelected;
        //Implement linked list between menu items
        protected cMenuItem leftLink;
        /// <summary>
        /// Left and right links are never assigned here; only up and down are set, through
        /// setLinks.
        /// </summary>
        protected cMenuItem rightLink;
        protected cMenuItem upLink;
        protected cMenuItem downLink;
        #endregion
        #region PROPERTIES
        public ReturnType returnType
        {
            get
            {
                return _returnType;
            }
        }
        public string returnMessage
        {
            get
            {
                return _returnMessage;
            }
        }
        public string menuEntry
        {
            get;
            set;
        }
        public int GUID
        {
            get
            {
                return _GUID;
            }
        }
        public MenuItemClass itemClass
        {
            get
            {
                return _itemClass;
            }
        }
        public int depth
        {
            get
            {
                return _depth;
            }
        }
        #endregion
        /// <summary>
        /// Called by derived objects, links item using GUID. It's their responsibility to call this method.
        /// Note we can pass null to avoid Link Up or Link Down.
        /// </summary>
        /// <param name="up"></param>
        /// <param name="down"></param>
        public void setLinks(cMenuItem up, cMenuItem down)
        {
            // A null argument keeps the existing link, so setLinks can set links but never clear
            // them.
            if (up != null)
                upLink = up;
            if (down != null)
                downLink = down;
        }
        /// <summary>
        /// Derived classes MUST call this constructor which sets parent menu reference.
        /// </summary>
        /// <param name="GUID"></param>
        /// <param name="parentMenu"></param>
        /// <param name="menuDepth"></param>
        public cMenuItem(int GUID, cMenu parentMenu, int menuDepth)
        {
            // The GUID is only stored here; any uniqueness must be kept by the caller.
            this._GUID = GUID;
            this.menuRef = parentMenu;
            this._depth = menuDepth;
        }
        #region COMUNICATION METHODS
        /// <summary>
        /// This method directly communicate with this menu element if it is selected or not. This info comes from
        /// menu, called by its internal loop.
        /// </summary>
        /// <param name="selected"></param>
        public void comunicateSelection(bool selected)
        {
            // Set by the menu on every pass; getTextToDisplay reads it to hide entries.
            currentlySelected = selected;
        }
        #endregion
        #region INPUT METHODS
        /// <summary>
        /// Virtual methods to represent input events.
        /// </summary>
        public virtual void upInput()
        {
        }
        public virtual void downInput()
        {
        }
        public virtual void leftInput()
        {
        }
        public virtual void rightInput()
        {
        }
        public virtual void enterInput()
        {
        }
        #endregion
        /// <summary>
        /// Must be implemented in derived classes, handles the text dtoring. Important to be abstract since this decide the way how the menuItem will be setted.
        /// </summary>
        /// <param name="selected"></param>
        /// <param name="positionOffset"></param>
        /// <returns></returns>
        public abstract string getTextToDisplay(bool selected, out float positionOffset);
    }
}
