using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GameMachine
{
    public class cLampEmitterInstance : cOmniEmitterInstance
    {
        #region variables

        // variables -------------------------------------------------------------------------------------------
        
        /// <summary>
        /// distance from the center of the emitter the particles are emitted in 3D space
        /// </summary>
        protected float _emissionOffset;
        /// <summary>
        /// Random number generator
        /// </summary>
        protected Random randomNumber;

        // variables -------------------------------------------------------------------------------------------

        #endregion

        #region constructors

        // constructors ----------------------------------------------------------------------------------------
        /// <summary>
        /// The constructor for the class.
        /// </summary>
        /// <param name="position">the position the emitter is placed in 3D space</param>
        /// <param name="offset">is the distance from the center of the emitter the particles are emitted. Cannot be lesser than 0.0f.</param>
        /// <param name="velocity">the velocity of the emitter in 3D space</param>
        /// <param name="particlesVelocity">the initial velocity of the particles in all the axes. negative or null values lead to no emission of particles, although it is tecnically feasible</param>
        /// <param name="emissionColor">The color the particles are emitted with</param>
        /// <param name="particlesSize">The size of the particles as multiplicator of the basic texture size</param>
        /// <param name="particlesLife">The life of the particles in seconds</param>
        /// <param name="maxParticles">The number of maximum contemporary particles in the scene</param>
        /// <param name="particlesPerSecond">The maximum generation rate of particles in particles/second</param>
        public cLampEmitterInstance(Vector3 position, float offset, Vector3 velocity, float particlesVelocity, Color emissionColor, float particlesSize, float particlesLife, short maxParticles, short particlesPerSecond) :
            base(position, offset, velocity, particlesVelocity, emissionColor, particlesSize, particlesLife, maxParticles, particlesPerSecond)
        {
            _emissionOffset = offset;
            // The seed comes from the object's hash code, so two instances usually get different
            // sequences.
            randomNumber = new Random(this.GetHashCode());
        }
        // constructors ----------------------------------------------------------------------------------------
        #endregion

        #region protected methods
        
        // protected methods -----------------------------------------------------------------------------------

        /// <summary>
        /// Particle setup with the emission directions laid out in descending rings
        /// </summary>
        protected override void setupParticle()
        {
            // The direction depends only on the slot index, not on randomness. Slots 0 to 39 form
            // a flat ring, and each later band forms a lower ring with fewer slots. Index 105
            // points straight down.
            int convertIndex = _creationIndex;
            
            // Above index 105 no branch matches, so those particles reuse the previous
            // _emitDirection.
            if (_creationIndex < 40)
                _emitDirection = Vector3.Normalize(new Vector3((float)Math.Cos((float)(convertIndex * Math.PI) / 20f) * 0.5f, 0.0f,
                                                    (float)Math.Sin((float)(convertIndex * Math.PI) / 20f) * 0.5f));
            else if (_creationIndex < 70)
                _emitDirection = Vector3.Normalize(new Vector3((float)Math.Cos(((float)(convertIndex * Math.PI) - 40f) / 15f) * 0.5f, -0.14f,
                                                    (float)Math.Sin(((float)(convertIndex * Math.PI) - 40f) / 15f) * 0.5f));
            else if (_creationIndex < 90)
                _emitDirection = Vector3.Normalize(new Vector3((float)Math.Cos(((float)(convertIndex * Math.PI) - 70f) / 10f) * 0.5f, -0.28f,
                                                    (float)Math.Sin(((float)(convertIndex * Math.PI) - 70f) / 10f) * 0.5f));
            else if (_creationIndex < 100)
                _emitDirection = Vector3.Normalize(new Vector3((float)Math.Cos(((float)(convertIndex * Math.PI) - 90f) / 5f) * 0.5f, -0.42f,
                                                    (float)Math.Sin(((float)(convertIndex * Math.PI) - 90f) / 5f) * 0.5f));
            else if (_creationIndex < 105)
                _emitDirection = Vector3.Normalize(new Vector3((float)Math.Cos(((float)(convertIndex * Math.PI) - 100f) / 2.5f) * 0.5f, -0.56f,
                                                    (float)Math.Sin(((float)(convertIndex * Math.PI) - 100f) / 2.5f) * 0.5f));
            else if (_creationIndex < 106)
                _emitDirection = Vector3.Normalize(new Vector3(0.0f, -0.7f, 0.0f));

            for (int i = 0; i < 4; i++)
            {
                // Particles start at a distance Offset from the centre, along their direction, and
                // move along that same direction.
                particles[_creationIndex * 4 + i].position = _position + _emitDirection * _offset;
                particles[_creationIndex * 4 + i].velocity = _particlesVelocity * _emitDirection;
                particles[_creationIndex * 4 + i].creationTime = _age;
                particles[_creationIndex * 4 + i].color = _emitColor;
            }
        }

        // protected methods -----------------------------------------------------------------------------------
        #endregion
    }
}
