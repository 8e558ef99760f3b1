/*
 * Draws a vertical fill bar whose filled part shrinks toward the bottom as value drops, with an
 * optional overlay image drawn over the whole area. Setting value recomputes two rectangles: the
 * section of barImage to copy and the screen rectangle it is drawn into. changePosition and both
 * draw methods reuse those two rectangles without recomputing the fill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    public class cGraphicalBar
    {

        #region members
        protected Texture2D topImage;
        protected Texture2D barImage;

        public Rectangle position;

        protected Rectangle barPosition;
        protected Rectangle barDrawSection;

        protected int _value;
        public virtual int value
        {
            get { return _value; }
            set
            {
                if (value != _value)
                {
                    _value = value;
                    // The section keeps the bottom value/maxValue share of the texture, so
                    // maxValue must not be zero. Example: barImage height 100, maxValue 50, value
                    // 20 gives Y = 100 - 2000/50 = 60 and Height 40; the integer division
                    // truncates.
                    barDrawSection.Y = barImage.Height - (barImage.Height * value) / maxValue;
                    barDrawSection.Height = barImage.Height - barDrawSection.Y;

                    // The screen rectangle takes the section's pixel height and keeps its bottom
                    // edge on the bottom edge of position.
                    barPosition.Y = position.Y + (position.Height - barDrawSection.Height);
                    barPosition.Height = barDrawSection.Height;
                }
            }
        }

        public Color barColor { get; set; }

        public int maxValue { get; set; }

        #endregion
        public cGraphicalBar(Rectangle position, int maxValue, Texture2D topImage, Texture2D barImage, Color barColor)
        {
            this.topImage = topImage;
            this.barImage = barImage;
            this.position = position;
            this.barColor = barColor;
            this.maxValue = maxValue;

            // The source section starts with the same width and height as the screen area,
            // anchored at the texture's top-left corner.
            barDrawSection = position;
            barDrawSection.X = 0;
            barDrawSection.Y = 0;

            barPosition = position;
            // _value is still 0 at this point, so the setter runs and fills the bar completely;
            // only a maxValue of 0 leaves the rectangles as they were.
            value = maxValue;
        }

        public void changePosition(int xPos, int yPos)
        {
            position.X = xPos;
            position.Y = yPos;

            barPosition.X = xPos;
            // Only the location moves; the fill height from the last value is kept and stays
            // bottom-aligned in the new area.
            barPosition.Y = position.Y + (position.Height - barDrawSection.Height);
        }

        #region drawings
        /// <summary>
        /// Draw the bar in its current state.
        /// </summary>
        /// <param name="gProcessor">GraphicProcessor to use for drawing.</param>
        public void draw(cGraphicProcessor gProcessor)
        {
            gProcessor.spriteBatch.Draw(barImage, barPosition, barDrawSection, barColor);
            if (topImage != null)
            {
                gProcessor.graphicsDevice.BlendState = BlendState.AlphaBlend;
                gProcessor.spriteBatch.Draw(topImage, position, Color.White);
            }
        }

        /// <summary>
        /// Draw the bar in its current state with the given transparency
        /// </summary>
        /// <param name="gProcessor">GraphicProcessor to use for drawing.</param>
        public void drawWithAlpha(cGraphicProcessor gProcessor, float alphaLevel)
        {
            gProcessor.spriteBatch.Draw(barImage, barPosition, barDrawSection,
                new Color(barColor.R / 255f, barColor.G / 255f, barColor.B / 255f, alphaLevel));
            if (topImage != null)
            {
                gProcessor.spriteBatch.Draw(topImage, position, new Color(1, 1, 1, alphaLevel));
            }
        }
        #endregion
    };
}
