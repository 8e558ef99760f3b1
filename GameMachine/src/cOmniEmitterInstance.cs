/*
 * Emits particles in random directions: each new particle starts offset units out from the emitter
 * along its direction and moves along that direction at the set speed.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public class cOmniEmitterInstance : cEmitterInstance
    {                      

        protected float _offset;       
        public float Offset
        {
            set { _offset = value; }
        }


        protected Random rnd;

        public cOmniEmitterInstance(Vector3 position, float offset, Vector3 velocity, float particlesVelocity, Color emissionColor, float particlesSize, float particlesLife, short maxParticles,short particlesPerSecond)
        : base(position, velocity, Vector3.Zero, particlesVelocity, emissionColor, particlesSize, particlesLife, maxParticles, particlesPerSecond)
        {
            _offset = offset;
            // Seeded from the instance's hash code, so separate emitters usually draw different
            // sequences.
            rnd = new Random(this.GetHashCode());
        }


        protected override void setupParticle()
        {
            // A random point in a cube centered on zero is normalized, so directions lean toward
            // the cube's diagonals instead of spreading evenly.
            _emitDirection = Vector3.Normalize(new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f));

            // All four vertices of the particle's quad get identical values; with offset 2 and
            // direction (0,1,0), they start 2 units above the emitter.
            for (int i = 0; i < 4; i++)
            {
                particles[_creationIndex * 4 + i].position = _position + _emitDirection * _offset;
                particles[_creationIndex * 4 + i].velocity = this._particlesVelocity * _emitDirection;
                particles[_creationIndex * 4 + i].creationTime = _age;
                particles[_creationIndex * 4 + i].color = _emitColor;
            }
        }
    }
}
