/*
 * Holds a text string together with a color and a screen position, which is built from separate x
 * and y coordinates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    public class cDeferredString
    {
        public string text;
        public Vector2 position;
        public Color color;

        public cDeferredString(string text, float x, float y, Color color)
        {
            this.text = text;
            this.position = new Vector2(x, y);
            this.color = color;
        }
    }
}
