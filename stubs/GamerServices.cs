// Stand-in for Microsoft.Xna.Framework.GamerServices' Guide message box, which MonoGame lacks:
// the box is written to standard output and the chosen button's number is read from standard
// input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert,
    }

    public static class Guide
    {
        /// <summary>
        /// An empty line, a number that names no button or the end of input closes the box with no
        /// choice (null).
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            List<string> options = buttons.ToList();
            Console.WriteLine(title);
            Console.WriteLine(text);
            for (int i = 0; i < options.Count; i++)
                Console.WriteLine(i + ": " + options[i]);

            Task<int?> task = Task.Factory.StartNew(_ =>
            {
                int choice;
                string line = Console.In.ReadLine();
                if (int.TryParse(line, out choice) && choice >= 0 && choice < options.Count)
                    return (int?)choice;
                return null;
            }, state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }
    }
}
