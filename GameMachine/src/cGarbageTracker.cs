using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Text;

namespace GameMachine
{
    /// <summary>
    /// Utility class to track garbage collections and generally when the .NET abstract machine halts the game
    /// </summary>
    public class cGarbageTracker
    {
        // variables -----------------------------------------------------------------------------------

        /// <summary>
        /// The StringBuilder which builds the garbage tracker string to print
        /// </summary>
        StringBuilder SB;
        /// <summary>
        /// Number of Garbage Collections elapsed since the game began
        /// </summary>
        int garbageCollectionCount;
        /// <summary>
        /// Garbage Collection tracker
        /// </summary>
        WeakReference gcTracker;
        /// <summary>
        /// Simple timer as a float to keep track of elapsed time
        /// </summary>
        float timer;
        /// <summary>
        /// Timer as it was before the last Garbage Collection
        /// </summary>
        float lastTimer;
        // variables -----------------------------------------------------------------------------------

        // constructor ---------------------------------------------------------------------------------
        /// <summary>
        /// The constructor for the class. Initializes the Garbage tracker
        /// </summary>
        public cGarbageTracker()
        {
            // The same builder is cleared and reused each frame, so updating the text allocates no
            // new builder.
            SB = new StringBuilder();
            // This object is referenced only by the weak reference. The next collection frees it,
            // and IsAlive turning false is the signal that a collection has happened.
            gcTracker = new WeakReference(new object());
        }
        // constructor ---------------------------------------------------------------------------------
        
        // public fucntions ----------------------------------------------------------------------------
        /// <summary>
        /// Function to regularly update the Garbage tracker and the current strings to print
        /// </summary>
        /// <param name="gameTime"></param>
        public void update(GameTime gameTime)
        {
            bool collected = false;
            // timer counts the seconds since the last detected collection. lastTimer keeps the
            // interval that ended at that collection.
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // if our weak reference is no longer alive, we know garbage collection 
            // has occured so increment the count
            if (!gcTracker.IsAlive)
            {
                collected = true;
                garbageCollectionCount++;
                lastTimer = timer;
                timer = 0;
                // allocate a new weak reference object
                gcTracker = new WeakReference(new object());
            }
            // Setting Length to 0 empties the builder but keeps its buffer, so each update avoids
            // a fresh allocation.
            SB.Length = 0;
            if (collected)
            {
                SB.Append("[GARBAGE!!!]");
            }
            else
            {
                SB.Append("[          ]");
            }
            SB.Append("Count: ");
            // ToString allocates a string on every update, which itself adds to the garbage being
            // tracked.
            SB.Append(garbageCollectionCount.ToString());
            if (gameTime.IsRunningSlowly)
            {
                SB.Append("\n[SLOW!!!!]");
            }
            else
            {
                SB.Append("\n[       ]");
            }
            SB.Append("\nTimer: ");
            // Appending a float allocates its formatted text each frame.
            SB.Append(timer);
            SB.Append("   (");
            SB.Append(lastTimer);
            SB.Append(")\n");
        }

        /// <summary>
        /// Fucnction to draw the Garbage tracker over the screen
        /// </summary>
        /// <param name="gProcessor">the graphics processor to handle the 2D drawings</param>
        public void draw(cGraphicProcessor gProcessor)
        {
            gProcessor.spriteBatchBegin();
            gProcessor.drawColoredRectangle(new Rectangle(20, 20, 200, 100), Color.Black);
            // Drawing straight from the StringBuilder avoids creating a string per frame. The text
            // must fit in the 200x100 black box drawn behind it.
            gProcessor.spriteBatch.DrawString(gProcessor.currentFont, SB, new Vector2(22, 22), Color.White);
            gProcessor.spriteBatchEnd();
        }
        // public fucntions ----------------------------------------------------------------------------
    }
}
