/*
 * Horizontal bar whose drawn width is the fraction value/maxValue of the bar image's width.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace GameMachine
{
    /// <summary>
    /// Gemetric for a horizontal graphical bar
    /// </summary>
    public class cGraphicalBar_Horizontal : cGraphicalBar
    {
        public override int value
        {
            set
            {
                if (value != _value)
                {
                    _value = value;
                    // The width is only recomputed when the value changes, and both rectangles
                    // take the same width. For example, an image 200 px wide with maxValue 50 and
                    // value 20 gives 200*20/50 = 80 px; the cast truncates any fraction.
                    barDrawSection.Width = (int)(barImage.Width * value / (float)maxValue);
                    barPosition.Width = barDrawSection.Width;
                }
            }
            get { return _value; }
        }
        #region constructors

        public cGraphicalBar_Horizontal(Rectangle position, int maxValue, Texture2D topImage, Texture2D barImage, Color barColor) : 
            base(position, maxValue, topImage, barImage, barColor)
        {
            
        }
        #endregion
    }
}
