/*
 * A two-button Yes/No message box whose getResult turns the Guide's choice into a bool, true only
 * for Yes.
 */
using System;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.GamerServices;

namespace GameMachine
{
    //always use the Yes value in your appreciation
    public class cXboxMessageBox_YesNo : cXboxMessageBox
    {
        bool failureResult;

        public cXboxMessageBox_YesNo(string caption, string text, MessageBoxIcon icon,bool failureResult)
            :base(caption,text,icon)
        {
            this.failureResult = failureResult;
            // Yes is added first, so it is button index 0, which getResult maps to true.
            options.Add("Yes");
            options.Add("No");
        }

        public bool getResult(IAsyncResult result)
        {
           Boolean ret = false;
           // EndShowMessageBox is called only for a non-null result; a null choice, meaning no
           // button was picked, yields false.
           int? choice = result != null ? Guide.EndShowMessageBox(result) : null;

            if (result != null && result.IsCompleted && !failed)
            {
                if (choice.HasValue)
                {
                    switch (choice.Value)
                    {
                        case 0: ret = true; break;
                        default: ret = false; break;
                    }
                }
                else
                {
                    ret = false;
                }
            }
            else
            {
                // A null result, an incomplete result or a failed show returns the caller's
                // failureResult.
                ret =failureResult;
            }

            if (result != null && result.AsyncWaitHandle != null)
            {
                result.AsyncWaitHandle.Dispose();
            }

            return ret;
        }
    }
}
