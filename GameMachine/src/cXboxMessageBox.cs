/*
 * A base for message boxes shown through the XNA Guide. The constructor stores the caption, text
 * and icon, and subclasses fill options with button labels. show starts the asynchronous box and
 * returns its IAsyncResult for a subclass to read; if the call throws, it returns null and sets
 * failed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.GamerServices;

namespace GameMachine
{
    public  abstract class cXboxMessageBox
    {


        protected List<string> options;
        protected string caption;
        protected string text;
        
        protected bool failed;

        private MessageBoxIcon icon;

        public cXboxMessageBox(string caption,string text , MessageBoxIcon icon)
        {
            options = new List<string>();
            this.caption = caption;

            // An empty caption or text is replaced by a placeholder; a null one throws on the
            // Length check.
            if (this.caption.Length == 0)
            {
                this.caption = "NULL TEXT!!";
            }
            this.text = text;

            if (this.text.Length == 0)
            {
                this.text = "NULL TEXT!!";
            }
            this.icon = icon;
        }

        /// <summary>
        /// Returns null if the guide call throws, and the failed flag is set until the next show.
        /// getResult then returns the caller's failure value.
        /// </summary>
        public IAsyncResult show()
        {
            IAsyncResult result=null;
            failed = false;
            try
            {
                // The 0 makes the first option the focused button.
                result = Guide.BeginShowMessageBox(caption, text, options, 0, icon, null, null);

            }
            catch (Exception)
            {
                failed = true;

                if (result != null && result.AsyncWaitHandle != null)
                {
                    result.AsyncWaitHandle.Dispose();
                }
            }
            return result;
        }
    }
}
