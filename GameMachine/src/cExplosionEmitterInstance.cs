/*
 * Requests its whole particle budget at once and lives for a fixed duration. initialize builds the
 * quad index buffer and calls addParticles. update only ages the emitter until that duration ends.
 * recycle resets the counters so the same buffers replay the burst at a new position and color.
 */
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public class cExplosionEmitterInstance : cOmniEmitterInstance
    {

        /// <summary>
        /// The duration is passed as the base's particle life, with zero emitter velocity and zero
        /// particles per second; setting newParticlesCount to the maximum requests every particle
        /// at once.
        /// </summary>
        public cExplosionEmitterInstance(Vector3 position, float offset, float particlesVelocity, Color emissionColor, float particlesSize, float explosionDuration, short maxParticles)
        : base(position, offset, Vector3.Zero, particlesVelocity, emissionColor, particlesSize, explosionDuration, maxParticles, 0)
        {            
            newParticlesCount = maxParticles;
        }



        /// <summary>
        /// Same as above, except the direction is passed to the base as the emitter velocity.
        /// </summary>
        public cExplosionEmitterInstance(Vector3 position, float offset, Vector3 particlesDirection, float particlesVelocity, Color emissionColor, float particlesSize, float explosionDuration, short maxParticles)
        : base(position, offset, particlesDirection, particlesVelocity, emissionColor, particlesSize, explosionDuration, maxParticles, 0)
        {
            newParticlesCount = maxParticles;
        }


        public override void initialize(GraphicsDevice gDevice, bool startImmediately)
        {


            for (int i = 0; i < _maxParticles; i++)
            {
                particles[i] = new Particle();
            }

            vBuffer = new DynamicVertexBuffer(gDevice, typeof(Particle), this._maxParticles * 4, BufferUsage.WriteOnly);
            iBuffer = new IndexBuffer(gDevice, IndexElementSize.SixteenBits, this._maxParticles * 6, BufferUsage.WriteOnly);            

            ushort[] particleIndices;

            particleIndices = new ushort[this._maxParticles * 6];

            // Each particle is a quad of four vertices and two triangles: particle 2 uses vertices
            // 8-11 and indices 12-17, holding 8,9,10 and 8,10,11. Sixteen-bit indices reach
            // 65,535, so at most 16,384 particles fit.
            for (int i = 0; i < this._maxParticles; i++)
            {
                particleIndices[i * 6 + 0] = (ushort)(i * 4 + 0);
                particleIndices[i * 6 + 1] = (ushort)(i * 4 + 1);
                particleIndices[i * 6 + 2] = (ushort)(i * 4 + 2);
                particleIndices[i * 6 + 3] = (ushort)(i * 4 + 0);
                particleIndices[i * 6 + 4] = (ushort)(i * 4 + 2);
                particleIndices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }

            iBuffer.SetData(particleIndices);

            addParticles();
            
            // With startImmediately false, the emitter is built but is neither alive nor active.
            _alive = startImmediately;
            _active = startImmediately;            
        }

        public override void update(GameTime gameTime)
        {
            _age += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Only age is tracked here; the emitter is marked dead once age reaches particlesLife,
            // and the definition's update then removes it.
            if (_age >= particlesLife)
            {
                _alive = false;
            }
        }

        public override void recycle(Vector3 position, Color color)
        {
            _alive = true;
            _active = true;
            _position = position;
            _emitColor = color;
            _age = 0;
            _aliveParticles = 0;
            _creationIndex = 0;
            _lockIndex = 0;
            creationTimer = 0;
            newParticlesCount = _maxParticles;
            _isDying = false;
            _hidden = false;
            _recycled = true;            
            addParticles();       
        }
    }
}
