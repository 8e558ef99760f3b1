using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    /// <summary>
    /// This emitter moves along a fixed ray translated of a fixed vector fixedDirection. Particle's creation is managed as follows:
    /// for axys XYZ, newParticleDirection will be calculated as Math.Sin(ageInSeconds*sinEmission). This allow oscillations, with a very
    /// high sinEmission sharper oscillation are produced, with a lower sinEmission, wider are the oscillation.
    /// </summary>
    public class cRayEmitterInstance : cEmitterInstance
    {
        #region VARIABLES DECLARATION
        /// <summary>
        /// Per-axis frequency of the oscillation, in radians per second of emitter age.
        /// </summary>
        protected Vector3 _sinEmission;
        /// <summary>
        /// Stored, but setupParticle never reads it.
        /// </summary>
        protected Vector3 _cosEmission;
        protected Vector3 _fixedDirection;
        Random randomNumber;
        #endregion
        #region MAIN METHODS
        /// <summary>
        /// Create a ray emitter. He won't fire any particles, if you don't set the alive flag.
        /// </summary>
        /// <param name="position">Location in world space of the emitter.</param>
        /// <param name="velocity">Velocity of the emitter.</param>
        /// <param name="sinEmission"></param>
        /// <param name="cosEmission"></param>
        /// <param name="fixedDirection">A translation of the newParticleDirection. The ray is then given by newParticleDirection+fixedDirection.
        /// Remind to normalize.</param>
        /// <param name="particlesVelocity">Starting velocity of the particles; the emitter will add this value and it's velocity.</param>
        /// <param name="emissionColor">A modifier to the particle color. If texture color is (255,255,255) and emissionColor (128,0,255), the resulting color will
        /// be texture color * emissionColor. Note that every particles will share this color.</param>
        /// <param name="particlesSize">Ho big the particles will be.</param>
        /// <param name="particlesLife">How much a particle will stay alive in seconds.</param>
        /// <param name="maxParticles">How many particles are managed by this instance at once.</param>
        /// <param name="particlesPerSecond">How many particles will be (&lt;=60).</param>
        public cRayEmitterInstance(Vector3 position, Vector3 velocity, Vector3 sinEmission, Vector3 cosEmission, Vector3 fixedDirection, float particlesVelocity, Color emissionColor, float particlesSize, float particlesLife, short maxParticles, short particlesPerSecond)
            : base(position, velocity, Vector3.Zero, particlesVelocity, emissionColor, particlesSize, particlesLife, maxParticles, particlesPerSecond)
        {
            // The base class is given a zero emission direction, because setupParticle rebuilds it
            // for every particle.
            this._sinEmission = sinEmission; this._cosEmission = cosEmission; this._fixedDirection = fixedDirection;
            randomNumber = new Random();
        }
        /// <summary>
        /// Setup a single particle. This is a different method than the base class one,
        /// ray emitter need to setup particles in a different way.
        /// </summary>
        protected override void setupParticle()
        {
            // Each axis swings between -1 and 1 with emitter age; with frequency 2 on X, one full
            // swing takes about 3.14 s.
            _emitDirection.X = (float)Math.Sin(_age * _sinEmission.X);
            _emitDirection.Y = (float)Math.Sin(_age * _sinEmission.Y);
            _emitDirection.Z = (float)Math.Sin(_age * _sinEmission.Z);
            // The result is not normalized, so speed changes as the offset and the swing add up.
            _emitDirection += _fixedDirection;
            for (int j = 0; j < 4; j++)
            {
                particles[_creationIndex * 4 + j].position = _position;
                particles[_creationIndex * 4 + j].velocity = _particlesVelocity * _emitDirection + _velocity;
                particles[_creationIndex * 4 + j].creationTime = this._age;
                // Every quad gets a random colour and emissionColor is ignored; Next(255) gives 0
                // to 254.
                particles[_creationIndex * 4 + j].color = new Color((byte)randomNumber.Next(255), (byte)randomNumber.Next(255), (byte)randomNumber.Next(255));
            }
        }
        #endregion
    }
}
