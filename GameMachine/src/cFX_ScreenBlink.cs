/*
 * Draws a full-screen coloured overlay whose opacity rises from zero to full, holds, then fades
 * back, after which the effect marks itself no longer alive. The constructor fills a one-pixel
 * texture with the chosen colour, and draw stretches that texture over the whole screen, tinted by
 * the current alpha. update adds elapsed seconds to a timer and steps through three phases,
 * resetting the timer at each phase change so every duration is measured from the start of its own
 * phase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    public class cFX_ScreenBlink : cGraphicEffect
    {
        private enum Phases { increase, sustain, decay };
        /// <summary>
        /// Starts at increase, the enum's default value.
        /// </summary>
        private Phases currentPhase;
        private Texture2D color;
        /// <summary>
        /// Seconds spent in the current phase.
        /// </summary>
        private float timer;
        private float alpha;
        private float timeToReachMax;
        private float timeToReachMin;
        private float timeToSustain;

        public cFX_ScreenBlink(GraphicsDevice gDevice, Color color, float timeToReachMax,
            float timeToSustain, float timeToReturnToZero)
        {
            this._type = cGraphicEffect.EffectType.screenBlink;
            this.color = new Texture2D(gDevice, 1, 1);
            this.color.SetData(new[] { color });
            this.timeToReachMax = timeToReachMax;
            this.timeToReachMin = timeToReturnToZero;
            this.timeToSustain = timeToSustain;
        }

        public override void update(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            switch (currentPhase)
            {
                case Phases.increase:
                    // Example: with timeToReachMax of 0.5 s, a timer of 0.25 s gives alpha 0.5,
                    // and at 0.5 s alpha reaches 1 and the sustain phase begins.
                    alpha = timer / timeToReachMax;
                    if (alpha >= 1.0f)
                    {
                        alpha = 1.0f;
                        currentPhase = Phases.sustain;
                        timer = 0.0f;
                    }
                    break;
                case Phases.sustain:
                    // Alpha is not touched here, so it stays at 1 for the whole hold.
                    if (timer >= timeToSustain)
                    {
                        currentPhase = Phases.decay;
                        timer = 0.0f;
                    }
                    break;
                case Phases.decay:
                    // Example: with timeToReturnToZero of 2 s, a timer of 0.5 s gives alpha 0.75.
                    // Once the timer reaches 2 s, alpha reaches 0 and the effect is no longer
                    // alive.
                    alpha = 1-(timer / timeToReachMin);
                    if (alpha <= 0.0f)
                    {
                        alive = false;

                    }
                    break;
            }
            
        }
        public override void draw(cGraphicProcessor gProcessor)
        {
            // The colour lives in the texture, while the tint is white with the current alpha, so
            // only the opacity changes from frame to frame.
            gProcessor.spriteBatch.Draw(color,
                new Rectangle(0, 0, gProcessor.SCREEN_WIDTH, gProcessor.SCREEN_HEIGHT),
                new Color(1.0f, 1.0f, 1.0f, alpha));
        }
    }
}
