/*
 * Base for particle effects: its constructor tags every instance with the particle effect type,
 * while subclasses fill the particle type that particleType exposes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace GameMachine.Graphics.GraphicFX
{
    public abstract partial class cParticleEffect : cGraphicEffect
    {
        protected ParticleEffectType _particleType;
        public ParticleEffectType particleType { get { return _particleType; } }

        public cParticleEffect()
        {
            _type = EffectType.particle;
        }
    }
}
