using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace GameMachine
{
    /// <summary>
    /// Static front door to the effects processor. setGameMachine must be called first, or every
    /// member will fail on a null reference.
    /// </summary>
    public static class cGraphicFXHelper
    {
        public static void setGameMachine(cGameMachine gm)
        {
            gmRef = gm;
        }

        static cGameMachine gmRef;


        /// <summary>
        /// Will create a subtle screen overlay that eventually will fade to transparency.
        /// Use this to simulate "getting hurt" screen effect.
        /// </summary>
        public static void screenBlink(Color color, float timeToReachMax, float timeToSustain, float timeToGoBackToZero)
        {
            gmRef.graphicProcessor.EFFECTS_COPROCESSOR.screenBlink(color, timeToReachMax, timeToSustain, timeToGoBackToZero);
        }



        /// <summary>
        /// Will draw a full screen color overlay
        /// </summary>
        public static void colorOverlay(Color color, float alpha)
        {
            gmRef.graphicProcessor.EFFECTS_COPROCESSOR.drawColorOverlay(color, alpha);
        }



        /// <summary>
        /// Updates the status of all querying effects
        /// </summary>
        /// <param name="gameTime"></param>
        public static void update(GameTime gameTime)
        {
            // Also updates the particle engine through updateAllEffects.
            gmRef.graphicProcessor.EFFECTS_COPROCESSOR.updateAllEffects(gameTime);
        }



        public static cParticlesEngine ParticlesEngine
        {
            get
            {
                return gmRef.graphicProcessor.EFFECTS_COPROCESSOR.ParticlesEngine;
            }
        }



    }
}
