/*
 * Scrolls a line of text leftward at a fixed speed. Once it has fully left the screen, it waits a
 * set time before restarting at its spawn X, leaving Y unchanged. Drawing passes the current
 * position to the graphics processor's shadowed-text call.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public class cScrollingText
    {
        private SpriteFont font;
        private string text;
        private Vector2 position;
        /// <summary>
        /// the original spawn position
        /// </summary>
        private Vector2 originalPosition;
        private float speed;
        private float timeToRespawn;
        private float respawnTimer;

        public cScrollingText( SpriteFont font, string text, int speed, Vector2 position, float respawnTimer )
        {
            this.font = font;
            this.text = text;
            this.speed = speed;
            originalPosition = position;
            this.position = position;
            this.timeToRespawn = respawnTimer;
        }

        public void update( float elapsedSeconds )
        {
            position.X -= speed * elapsedSeconds;
            // The respawn timer runs only while the text's right edge is left of zero. For
            // example, at speed 100 a 200-wide text starting at X 0 is fully off after just over 2
            // seconds.
            if( position.X + font.MeasureString( text ).X < 0 )
            {
                respawnTimer += elapsedSeconds;
                if( respawnTimer >= timeToRespawn )
                {
                    respawnTimer = 0;
                    position.X = originalPosition.X;
                }
            }
        }

        public void draw( cGraphicProcessor gProcessor, Color color )
        {
            gProcessor.drawShadowedText( font, text, position, 2, color, Color.Black * .2f );
        }
    }
}
