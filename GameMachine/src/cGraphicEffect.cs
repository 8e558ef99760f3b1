/*
 * Abstract base for graphic effects: each effect starts alive, carries a type tag that subclasses
 * set through _type, and provides update and draw, where draw uses a cGraphicProcessor.
 */
using Microsoft.Xna.Framework;

namespace GameMachine
{
    /// <summary>
    /// Base class for graphic effects.
    /// </summary>
    public abstract class cGraphicEffect
    {
        public enum EffectType
        {
            screenBlink,
            particle,
            decal,
        }

        public bool alive { set; get; }

        protected EffectType _type;
        public EffectType type { get { return _type; } }

        public cGraphicEffect()
        {
            alive = true;
        }

        abstract public void update(GameTime gameTime);


        abstract public void draw(cGraphicProcessor gProcessor);
    }
}
