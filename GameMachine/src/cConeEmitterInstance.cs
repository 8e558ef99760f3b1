using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    /// <summary>
    /// Particles are emitted in a cone shape. emissionDirection is where the cone is pointed; the sharper
    /// the cone, the more similar to a ray.
    /// </summary>
    public class cConeEmitterInstance : cEmitterInstance
    {
        #region VARIABLES DECLARATION
        /// <summary>
        /// The base of the cone, in what range emissionDirection goes. Think at a circle havin radius
        /// equal to coneRange. 
        /// The other point tied to the cone is the origin of the emitter.
        /// </summary>
        protected float _coneRange;
        /// <summary>
        /// How tall the cone is along the emission direction. The higher the cone, the sharper the shape.
        /// </summary>
        protected float _coneHeight;
        /// <summary>
        /// An Up defines the up direction of the emitter. Used to calculate branching direction as from emission direction.
        /// </summary>
        protected Vector3 _up;
        /// <summary>
        /// Each cone emitter has its own Random, seeded from the clock; emitters created at the
        /// same moment may produce the same sequence.
        /// </summary>
        protected Random randomNumber;
        #endregion
        #region PROPERTIES
        public float ConeRange
        {
            get { return _coneRange; }
            set { _coneRange = value; }
        }
        public float ConeHeight
        {
            get { return _coneHeight; }
            set { _coneHeight = value; }
        }
        public Vector3 Up
        {
            get { return _up; }
            set { _up = value; }
        }
        #endregion
        #region MAIN METHODS
        /// <summary>
        /// Create a cone emitter. He won't fire any particles, if you don't set the alive flag.
        /// </summary>
        /// <param name="position">Location in world space of the emitter.</param>
        /// <param name="velocity">Velocity of the emitter.</param>
        /// <param name="emissionDirection">The direction of the emitter. Also where the cone is pointed.</param>
        /// <param name="up">An up vector to determine the up direction of the emitter. Useful to define the tilt of the emitter.</param>
        /// <param name="coneRange">The base of the cone: a circle centered on the emitter with radius equal to this value defines the extension of the cone.
        /// A small range will produce a very narrow beam cone</param>
        /// <param name="coneHeight">How height is the cone. The higher the cone, the sharper the shape become.</param>
        /// <param name="particlesVelocity">Starting velocity of the particles; the emitter will add this value and it's velocity.</param>
        /// <param name="emissionColor">A modifier to the particle color. If texture color is (255,255,255) and emissionColor (128,0,255), the resulting color will
        /// be texture color * emissionColor. Note that every particles will share this color.</param>
        /// <param name="particlesSize">Ho big the particles will be.</param>
        /// <param name="particlesLife">How much a particle will stay alive in seconds.</param>
        /// <param name="maxParticles">How many particles are managed by this instance at once.</param>
        /// <param name="particlesPerSecond">How many particles will be emitted in 1 second.</param>
        public cConeEmitterInstance(Vector3 position, Vector3 velocity, Vector3 emissionDirection, Vector3 up, float coneRange, float coneHeight, float particlesVelocity, Color emissionColor, float particlesSize, float particlesLife, short maxParticles, short particlesPerSecond)
            : base(position, velocity, emissionDirection, particlesVelocity, emissionColor, particlesSize, particlesLife, maxParticles, particlesPerSecond)
        {
            // Range and height together set the cone angle: the spread follows atan(range/height),
            // so range 1 and height 1 give a 45 degree spread.
            this._coneRange = coneRange;
            this._coneHeight = coneHeight;
            this._up = up;
            randomNumber = new Random();
        }
        /// <summary>
        /// Setup a single particle. This is a different method than the base class one,
        /// cone emitter need to setup particles in a different way.
        /// </summary>
        protected override void setupParticle()
        {
            //Setup branch direction, length is based on coneHeight
            Vector3 branchDirection = Vector3.Normalize(_up) * _coneRange + _emitDirection * _coneHeight;
            //Rotate arround cone axis to obtain a cone
            branchDirection = Vector3.Transform(branchDirection, Matrix.CreateFromAxisAngle(_emitDirection, (float)((Math.PI * 2) * randomNumber.NextDouble())));
            // All four corners of the quad get identical physics data.
            for (int j = 0; j < 4; j++)
            {
                particles[_creationIndex * 4 + j].position = _position;
                // The emitter velocity is added to the particle's own.
                particles[_creationIndex * 4 + j].velocity = _particlesVelocity * branchDirection + _velocity;
                particles[_creationIndex * 4 + j].creationTime = this._age;
                particles[_creationIndex * 4 + j].color = _emitColor;
            }
        }
        #endregion
    }
}
