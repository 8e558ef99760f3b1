/*
 * An emitter variant that places each new particle on an orbit around the emitter instead of
 * giving it a velocity. setupParticle computes a point from the emitter's age times the particle
 * speed and scales each axis by the emission direction, then by the range. It writes that point,
 * offset from the emitter's position, into the four particle entries at the current creation
 * index.
 */
using System;
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public class cOrbitalEmitterInstance:cEmitterInstance
    {
        private float _range;
        public float Range { get { return _range; } set { _range = value; } }


        public cOrbitalEmitterInstance(Vector3 position, Vector3 velocity, 
            float range, Vector3 emissionDirection, float particlesVelocity, 
            Color emissionColor, float particlesSize, float particlesLife, short maxParticles,
            short particlesPerSecond)
            :base(position, velocity, emissionDirection, particlesVelocity, emissionColor, 
            particlesSize, particlesLife, maxParticles,particlesPerSecond)
        {
            _range=range;
        }

        protected override void setupParticle()
        {
            // Example: when age times speed is 0 the point is (dir.X, 0, 0). Y and Z share the
            // same sine, so they always move together.
            Vector3 orbitPosition = new Vector3((float)Math.Cos((double)(_age * _particlesVelocity)) * _emitDirection.X,
                (float)Math.Sin((double)(_age * _particlesVelocity)) * _emitDirection.Y,
                (float)Math.Sin((double)(_age * _particlesVelocity)) * _emitDirection.Z);

            // Each particle occupies four consecutive slots, and all four get the same position,
            // zero velocity, creation time and colour.
            for (int j = 0; j < 4; j++)
            {
                particles[_creationIndex * 4 + j].position = _position + orbitPosition * _range;
                particles[_creationIndex * 4 + j].velocity = Vector3.Zero;
                particles[_creationIndex * 4 + j].creationTime = _age;
                particles[_creationIndex * 4 + j].color = _emitColor;
            }

        }

    }
}
