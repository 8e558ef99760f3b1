using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    /// <summary>
    /// Particles will be created in form of vortex. Needs a coneEmitter to work, since they shares some variables.
    /// </summary>
    public class cVortexEmitterInstance : cConeEmitterInstance
    {
        #region VARIABLES DECLARATION
        /*
        What angle to emit the particles. Emit new particles increasing this value of coneRotationSpeed radians. 
        */
        private float _creationAngle;
        /*
        How many radians the emission angle advances at every new particle. 
        */
        private float _coneRotationSpeed;
        #endregion
        #region MAIN METHODS
        /// <summary>
        /// Create a vortex emitter. He won't fire any particles, if you don't set the alive flag.
        /// </summary>
        /// <param name="position">Location in world space of the emitter.</param>
        /// <param name="velocity">Velocity of the emitter.</param>
        /// <param name="emissionDirection">The direction of the emitter. Also where the cone is pointed.</param>
        /// <param name="up">An up vector to determine the up direction of the emitter. Useful to define the tilt of the emitter.</param>
        /// <param name="coneRange">The base of the cone: a circle centered on the emitter with radius equal to this value defines the extension of the cone.
        /// A small range will produce a very narrow beam cone</param>
        /// <param name="coneHeight">How tall is the cone. The higher the cone, the sharper the shape become.</param>
        /// <param name="particlesVelocity">Starting velocity of the particles; the emitter will add this value and it's velocity.</param>
        /// <param name="emissionColor">A modifier to the particle color. If texture color is (255,255,255) and emissionColor (128,0,255), the resulting color will
        /// be texture color * emissionColor. Note that every particles will share this color.</param>
        /// <param name="particlesSize">Ho big the particles will be.</param>
        /// <param name="particlesLife">How much a particle will stay alive in seconds.</param>
        /// <param name="maxParticles">How many particles are managed by this instance at once.</param>
        /// <param name="particlesPerSecond">How many particles will be emitted in 1 second.</param>
        /// <param name="coneRotationSpeed">How many radians the emission rotates at every new particle.</param>
        public cVortexEmitterInstance(Vector3 position, Vector3 velocity, Vector3 emissionDirection, Vector3 up, float coneRange, float coneHeight, float coneRotationSpeed, float particlesVelocity, Color emissionColor, float particlesSize, float particlesLife, short maxParticles, short particlesPerSecond)
            : base(position, velocity, emissionDirection, up, coneRange, coneHeight, particlesVelocity, emissionColor, particlesSize, particlesLife, maxParticles, particlesPerSecond)
        {
            // Repeats what the base constructor already stored; it has no further effect.
            this._coneRange = coneRange;
            this._coneRotationSpeed = coneRotationSpeed;
            //Emit first particle pointed directly to his up direction.
            this._creationAngle = 0;
        }
        /// <summary>
        /// Setup a single particle. This is a different method than the base class one,
        /// cone emitter need to setup particles in a different way. This method implements a vortex behaviour.
        /// </summary>
        protected override void setupParticle()
        {
            //Setup branch direction, length is based on coneHeight. The cone emission angle is defined by _coneRange
            Vector3 branchDirection = Vector3.Normalize(_up * _coneRange + _emitDirection * _coneHeight);
            //Rotate arround cone axis to obtain a cone
            branchDirection = Vector3.Transform(branchDirection, Matrix.CreateFromAxisAngle(_emitDirection, _creationAngle));
            for (int j = 0; j < 4; j++)
            {
                particles[_creationIndex * 4 + j].position = _position;
                particles[_creationIndex * 4 + j].velocity = _particlesVelocity * branchDirection + _velocity;
                particles[_creationIndex * 4 + j].creationTime = this._age;
                particles[_creationIndex * 4 + j].color = _emitColor;
            }
            // The angle grows without bound; float precision falls off after very long runs.
            _creationAngle += _coneRotationSpeed;
        }
        #endregion
    }
}
