using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{
    //emits in opposite direction from actual apex of the cone
    //the cone height is a pure emission parameter
    public class cReverseConeEmitterInstance : cConeEmitterInstance
    {
        public cReverseConeEmitterInstance(Vector3 position, Vector3 velocity, Vector3 emissionDirection, Vector3 up
                                          , float coneRange, float coneHeight, float particlesVelocity, Color emissionColor, float particlesSize
                                          , float particlesLife, short maxParticles, short particlesPerSecond)
            : base(position, velocity, emissionDirection, up, coneRange, coneHeight, particlesVelocity, emissionColor, particlesSize, particlesLife, maxParticles, particlesPerSecond)
        {            
            _coneRange = coneRange;
            _up = up;
            randomNumber = new Random(GetHashCode());
        }

        /// <summary>
        /// Places each particle on a circle of radius coneRange around the emitter. The particle
        /// flies inward along the cone surface toward the apex at coneHeight along the emit
        /// direction.
        /// </summary>
        protected override void setupParticle()
        {           
            //define the base point  on the circle
            Vector3 base1 = Vector3.Normalize(_up) * _coneRange;
            //transform it randomly around the Z axis
            base1 = Vector3.Transform(base1, Matrix.CreateFromAxisAngle(_emitDirection, (float)(randomNumber.NextDouble() * Math.PI * 2)));
            //get the base to apex.            
            Vector3 baseApex = Vector3.Normalize(-base1 + _emitDirection * _coneHeight);
          
            //define position and velocity
            for (int i = 0; i < 4; i++)
            {
                particles[_creationIndex * 4 + i].position = _position + base1 ;
                particles[_creationIndex * 4 + i].velocity = _particlesVelocity * baseApex;
                particles[_creationIndex * 4 + i].creationTime = _age;
                particles[_creationIndex * 4 + i].color = _emitColor;             
            }
        }
    }
}
