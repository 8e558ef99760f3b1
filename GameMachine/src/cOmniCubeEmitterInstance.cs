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
    /// <summary>
    /// Class for Omni-directional instanced emitters. Extended to better visual appearance taking into account the actual cubic forma given to the emitted particles. Particles are emitted inside a cube whose length is twice the length of the offset parameter and whose center is situated on the position given as input to the constructor.
    /// </summary>
    public class cOmniCubeEmitterInstance : cOmniEmitterInstance
    {
        #region variables
        
        // variables --------------------------------------------------------------------------------------
        /// <summary>
        /// maximum value of the offset of the cube's vertex on the x, y and z axes. Ranges from 0.0f to 1.0f
        /// </summary>
        protected float _emissionOffsetSaturation;
        /// <summary>
        /// maximum value of the offset of the cube's vertex on the x, y and z axes. Ranges from 0.0f to 1.0f
        /// </summary>
        public float Saturation { set { _emissionOffsetSaturation = value; } }

        // variables --------------------------------------------------------------------------------------

        #endregion

        #region constructor
        
        // constructor ------------------------------------------------------------------------------------
        
        /// <summary>
        /// The constructor for the class.
        /// </summary>
        /// <param name="position">the position the emitter is placed in 3D space</param>
        /// <param name="offset">is the distance from the center of the emitter the particles are emitted. Cannot be lesser than 0.0f.</param>
        /// <param name="saturation">maximum value of the offset of the cube's vertex on the x, y and z axes. Ranges from 0.0f to 1.0f</param>
        /// <param name="velocity">the velocity of the emitter in 3D space</param>
        /// <param name="particlesVelocity">the initial velocity of the particles in all the axes. negative or null values lead to no emission of particles, although it is tecnically feasible</param>
        /// <param name="emissionColor">The color the particles are emitted with</param>
        /// <param name="particlesSize">The size of the particles as multiplicator of the basic texture size</param>
        /// <param name="particlesLife">The life of the particles in seconds</param>
        /// <param name="maxParticles">The number of maximum contemporary particles in the scene</param>
        /// <param name="particlesPerSecond">The maximum generation rate of particles in particles/second</param>
        public cOmniCubeEmitterInstance(Vector3 position, float offset, float saturation, Vector3 velocity, float particlesVelocity, Color emissionColor, float particlesSize, float particlesLife, short maxParticles, short particlesPerSecond) :
            base(position, offset, velocity, particlesVelocity, emissionColor, particlesSize, particlesLife, maxParticles, particlesPerSecond)
        {
            // Stored as an absolute clamp bound on each axis, not as a fraction of the offset.
            // With offset 1.0 and saturation 0.5 the particles start inside a cube of half-side
            // 0.5.
            _emissionOffsetSaturation = saturation;
        }
        // constructor ------------------------------------------------------------------------------------
        #endregion

        #region protected methods

        // protected methods ------------------------------------------------------------------------------
        /// <summary>
        /// Sets up the particle at the creation index with a random direction, its offset clamped inside the cube
        /// </summary>
        protected override void setupParticle()
        {
            // Components are drawn uniformly in [-0.5, 0.5) and then normalised, so directions are
            // not spread evenly over the sphere. An all-zero draw would give a NaN direction.
            _emitDirection = Vector3.Normalize(new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f));
            Vector3 offsetForCenter = _emitDirection * _offset;
            // Clamping each axis separately squares the sphere of radius _offset into a
            // cube. For example, direction (0.8, 0.6, 0) with offset 1 and saturation 0.5 gives a
            // start offset of (0.5, 0.5, 0), while the velocity keeps the unclamped direction.
            offsetForCenter.X = MathHelper.Clamp(offsetForCenter.X, -_emissionOffsetSaturation, _emissionOffsetSaturation);
            offsetForCenter.Y = MathHelper.Clamp(offsetForCenter.Y, -_emissionOffsetSaturation, _emissionOffsetSaturation);
            offsetForCenter.Z = MathHelper.Clamp(offsetForCenter.Z, -_emissionOffsetSaturation, _emissionOffsetSaturation);

            // Each logical particle owns four consecutive entries in particles, one per quad
            // corner, so index _creationIndex*4+i must stay in step with the base class's array
            // sizing.
            for (int i = 0; i < 4; i++)
            {
                particles[_creationIndex * 4 + i].position = _position + offsetForCenter;
                particles[_creationIndex * 4 + i].velocity = _particlesVelocity * _emitDirection;
                particles[_creationIndex * 4 + i].creationTime = _age;
                particles[_creationIndex * 4 + i].color = _emitColor;
            }
        }
        // protected methods ------------------------------------------------------------------------------
        #endregion
    }
}
