/*
 * Runs full-screen and queued graphic effects each frame. updateAllEffects advances the effect
 * list, the blink fade and the particle engine. drawAllEffects then paints, inside one sprite
 * batch, the remaining effects, the blink layer and a one-frame color overlay. Both layers stretch
 * a single 1x1 white texture over the screen, tinted by their color. screenBlink starts a fade
 * that moves through increase, sustain and decay over later updates, while drawColorOverlay only
 * requests a tint for the next draw.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using GameMachine;

namespace GameMachine
{
    public class cEffectsProcessor
    {
        /// <summary>
        /// Stages of the screen blink; inactive means no blink layer is drawn and a new screenBlink
        /// call is accepted.
        /// </summary>
        enum BlinkPhases
        {
            increase,
            sustain,
            decay,
            inactive
        }


        private cGraphicProcessor gProcessor;
        private cParticlesEngine _particlesEngine;
        public cParticlesEngine ParticlesEngine
        {
            get { return _particlesEngine; }
        }

        List<cGraphicEffect> effects = new List<cGraphicEffect>();

        Texture2D colorOverlay;
        /// <summary>
        /// Tint for the next drawAllEffects only; an alpha of 0 means there is nothing to draw.
        /// </summary>
        Color overlayColor;
               
        Color blinkColor;
        /// <summary>
        /// Seconds spent in the current blink phase; each move into sustain or decay restarts it,
        /// and screenBlink sets it to 0.
        /// </summary>
        float blink_timer;
        float blink_alpha;
        float blink_timeToReachMax;
        float blink_timeToReachMin;
        float blink_timeToSustain;
        BlinkPhases blink_currentPhase = BlinkPhases.inactive;
        Rectangle screenArea;

        
       
        public cEffectsProcessor(cGraphicProcessor graphicProcessor)
        {
            gProcessor = graphicProcessor;
            _particlesEngine = new cParticlesEngine(graphicProcessor,3);                                 

            //Initialize the screen overlay
            Color[] data = new Color[] { Color.White };             
            colorOverlay = new Texture2D(graphicProcessor.graphicsDevice, 1, 1);
            colorOverlay.SetData<Color>(data);

            screenArea = new Rectangle(0,0,graphicProcessor.SCREEN_WIDTH,graphicProcessor.SCREEN_HEIGHT);           
        }
        
        
        public void updateAllEffects(GameTime gameTime)
        {            
            // The index advances only past live effects, because RemoveAt shifts the next effect
            // into slot i; dead effects are dropped without another update.
            for (int i = 0; i < effects.Count; )
            {
                if (effects[i].alive == false)
                {
                    effects.RemoveAt(i);
                }
                else
                {
                    effects[i].update(gameTime);
                    i++;
                }
            }
         
            if (blink_currentPhase != BlinkPhases.inactive)
            {                              
                blink_timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

                switch (blink_currentPhase)
                {
                    case BlinkPhases.increase:

                        // Linear ramp: with timeToReachMax 0.2 s, a timer of 0.1 s gives alpha
                        // 0.5.
                        blink_alpha = blink_timer / blink_timeToReachMax;

                        if (blink_alpha >= 1) //If reached 100% of overlay intensity
                        {
                            blink_alpha = 1;
                            blink_currentPhase = BlinkPhases.sustain;
                            blink_timer = 0;
                        }
                        break;
                    
                    
                    case BlinkPhases.sustain:
                        
                        if (blink_timer >= blink_timeToSustain)
                        {
                            blink_currentPhase = BlinkPhases.decay;
                            blink_timer = 0;
                        }
                        break;
                    
                    
                    case BlinkPhases.decay:
                        
                        // Fades from 1 toward 0: with timeToGoBackToZero 0.4 s, a timer of 0.1 s
                        // gives alpha 0.75, drawn as byte 191.
                        blink_alpha = 1 - (blink_timer / blink_timeToReachMin);
                                                                        
                    
                        // Alpha can dip below 0 on the last step, but the phase turns inactive
                        // before the next draw, so that value is never cast to a byte.
                        if (blink_alpha <= 0)
                          blink_currentPhase = BlinkPhases.inactive;                    
                        break;
                }                                         
            }


            _particlesEngine.update(gameTime);            
        }



        public void drawAllEffects(GameTime gameTime)
        {                        
            gProcessor.spriteBatchBegin();

            for (int i = 0; i < effects.Count; i++)
                effects[i].draw(gProcessor);    
        
            
            // The blink layer is drawn after the queued effects, with the phase alpha scaled to
            // the 0-255 range.
            if (blink_currentPhase != BlinkPhases.inactive)
                gProcessor.spriteBatch.Draw(colorOverlay, screenArea, new Color(blinkColor.R, blinkColor.G, blinkColor.B, (byte)(255 * blink_alpha)));            


            if (overlayColor.A != 0)
            {
                gProcessor.spriteBatch.Draw(colorOverlay, screenArea, overlayColor);
                // Clearing alpha after one draw means drawColorOverlay must be called every frame
                // to keep the tint on screen.
                overlayColor.A = 0;
            }


            gProcessor.spriteBatchEnd();                      
        }



        public void addEffect(cGraphicEffect effect)
        {
            effects.Add(effect);
        }

        public void drawColorOverlay(Color color, float alpha)
        {
            overlayColor = color;
            overlayColor.A = (byte)(255 * alpha);

        }



        /// <summary>
        /// A call made while a blink is running is ignored; it neither restarts nor queues the
        /// blink.
        /// </summary>
        public void screenBlink(Color color, float timeToReachMax, float timeToSustain, float timeToGoBackToZero)
        {                   
            if (blink_currentPhase == BlinkPhases.inactive)
            {
                blinkColor = color;
                blink_timeToReachMax = timeToReachMax;
                blink_timeToSustain = timeToSustain;
                blink_timeToReachMin = timeToGoBackToZero;                
                blink_timer = 0;
                blink_currentPhase = BlinkPhases.increase;                
            }            
        }
    }
}
