using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameMachine
{   
    /// <summary>
    /// Represent a basic Emitter. Derivated emitter unit just differ by how the particles are setup. No need
    /// to touch the entire emitter unit for this purpose: just override the setupParticle method.
    /// For example, cConeEmitterInstance emit new particles in a cone pattern.
    /// </summary>
    public class cEmitterInstance
    {
        #region VARIABLES DECLARATION
        /*
        World location of the emitter.
        */
        protected Vector3 _position;
        /*
        Velocity in m/s of the emitter. Every new particle adds it's own velocity to
        this constant value.
        */
        protected Vector3 _velocity;
        /*
        Determines in which direction the particle emits. random, sine wave, fixed...defined in derived class
        with the particle creation process.
        */
        protected Vector3 _emitDirection;
        /*
        Starting velocity for any new particle emitted by this emitter. As in real, this velocity
        is added to the emitter velocity to get the final speed of the particle.
        */
        protected float _particlesVelocity;
        /*
        Emission color of each particle.
        */
        protected Color _emitColor;
        /*
        Maximum numbers of particles for this instance.
        */
        protected short _maxParticles;
        /*
        The size of the particle. This size is expressed expressed in world units (like the velocity) and because
        we're using AlphaQuest to render, it is equivalent to the quad size.
        */
        protected float _particlesSize;
        /*
        The particles will die after particlesLife.
        */
        protected float particlesLife;
        /*
        The number of alive particles managed by the emitter.
        */
        protected short _aliveParticles;
        /*
        Pointer to the firs position in emission queue.
        */
        protected int _creationIndex; protected int _lockIndex;
        /*
        Time between two emissions, countdown to the next emission and number of particles waiting to be created.
        */
        protected float _creationInterval, creationTimer; protected short newParticlesCount;
        /*
        Flags defining the state of the emitter instance.
        -alive: can fire particles. AlphaQuest pick them as maintaining the very last state
        of the emitter used to create them, althought the increment mechanism had halted.
        -active: tells if the emitter is active now, or is dying. If dead, the emissionState
        becomes halt and this flag is managed under the ParticleEngine authority to become false.
        -hidden: if true, the emitter instance can't fire new particles.
        -belongsToReservedPool: tells whenever cEmitterInstance belongs to a reserved simulation pool; Call killEmitter
        to start the death and the releasing process; the ParticleEngine then release the resource 
        to the pool if the belongsToReservedPool is true.
        */
        protected bool _alive,
            _active,
            _hidden, 
            _isDying; protected float _deathTimer; protected float _age;
        /*
        The particles system is directly manipulated in this object. After determined the babe vertices
        to render in AQ we just run throug this array and render the one needed to be rendered.
        */
        protected Particle[] particles;
        /*
        Where the particle data are set
        */
        protected DynamicVertexBuffer vBuffer; protected IndexBuffer iBuffer;
        /*
        If true, this instance can be reused with different settings when called in recycle(Vector3 position, Color color).
        */
        protected bool _recycled;
        #endregion
        #region PROPERTIES
        public Vector3 Position
        {
            get { return _position; }
            set { _position = value; }
        }
        public Vector3 Velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }
        public Vector3 EmssionDirection
        {
            get { return _emitDirection; }
            set { _emitDirection = value; }

        }
        public float ParticlesVelocity
        {
            get { return _particlesVelocity; }
            set { _particlesVelocity = value; }
        }
        public Color EmissionColor
        {
            get { return _emitColor; }
            set { this._emitColor = value; }
        }
        public short MaxParticles
        {
            get { return this._maxParticles; }
        }
        public float ParticlesSize
        {
            get { return this._particlesSize; }
            set { this._particlesSize = value; }
        }
        public float ParticlesTimeToLive
        {
            get
            {
                return particlesLife;
            }

        }
        public short AliveParticles
        {
            get { return _aliveParticles; }
        }
        public int CreationIndex
        {
            get { return this._creationIndex; }
        }
        public int LockIndex
        {
            get { return this._lockIndex; }
        }
        public float CreationInterval
        {
            get { return _creationInterval; }
            set { _creationInterval = value; }
        }
        public bool Alive
        {
            get { return this._alive; }
            set { _alive = value; }
        }
        public bool Active
        {
            get { return this._active; }
            set { _active = value; }
        }
        public bool Hidden
        {
            get { return _hidden; }
            set { _hidden = value; }
        }
        public float Age
        {
            get { return this._age; }
        }
        public DynamicVertexBuffer VertexBuffer
        {
            get
            {
                return vBuffer;
            }
        }
        public IndexBuffer IndexBuffer
        {
            get
            {
                return iBuffer;
            }
        }
        public bool Recycled
        {
            get { return this._recycled; }
        }
        public bool belongsToReservedPool
        {
            get;
            set;
        }
        #endregion
        #region MAIN METHODS
        /// <summary>
        /// Create an emitter unit. He won't fire any particles, if you don't set the alive flag.
        /// </summary>
        /// <param name="position">Location in world space of the emitter.</param>
        /// <param name="velocity">Velocity of the emitter.</param>
        /// <param name="emissionDirection">Which is the direction along which every particles are emitted.</param>
        /// <param name="particlesVelocity">Starting velocity of the particles; the emitter will add this value and it's velocity.</param>
        /// <param name="emissionColor">A modifier to the particle color. If texture color is (255,255,255) and emissionColor (128,0,255), the resulting color will
        /// be texture color * emissionColor. Note that every particles will share this color.</param>
        /// <param name="particlesSize">Ho big the particles will be.</param>
        /// <param name="particlesLife">How much a particle will stay alive in seconds.</param>
        /// <param name="maxParticles">How many particles are managed by this instance at once.</param>
        /// <param name="particlesPerSecond">How many particles will be emitted in a second.</param>
        public cEmitterInstance(Vector3 position, Vector3 velocity, Vector3 emissionDirection, float particlesVelocity, Color emissionColor, float particlesSize, float particlesLife, short maxParticles, float particlesPerSecond)
        {
            this._emitColor = emissionColor;
            this._particlesSize = particlesSize;
            this._emitDirection = emissionDirection;
            this._position = position;
            this._velocity = velocity;
            this._particlesVelocity = particlesVelocity;
            this._age = 0;
            this._maxParticles = maxParticles;
            // Four vertices per particle, one per quad corner, so index p uses slots p*4 to p*4+3.
            this.particles = new Particle[maxParticles * 4];
            this._aliveParticles = 0;
            this.particlesLife = particlesLife;
            this._creationIndex = 0; this._lockIndex = 0;
            this.creationTimer = 0;
            // Seconds between emissions; 20 per second gives 0.05. A value of zero gives an
            // infinite interval.
            this._creationInterval = 1f / particlesPerSecond;
            this.newParticlesCount = 0;
            this._alive = false;
            this._isDying = false;
            this._hidden = false;
            this._active = true;
        }
        /// <summary>
        /// Initialize particle system, VB and IB. This method must be called once from graphic thread.
        /// </summary>
        /// <param name="gDevice"></param>
        /// <param name="startImmediately">If true, set the alive to true at init time.</param>
        public virtual void initialize(GraphicsDevice gDevice, bool startImmediately)
        {
            // Must run before any emission, since addParticles writes into these slots and the
            // vertex buffer.
            for (int i = 0; i < _maxParticles * 4; i++)
                particles[i] = new Particle();
            this.vBuffer = new DynamicVertexBuffer(gDevice, typeof(Particle), _maxParticles * 4, BufferUsage.WriteOnly);
            // Six indices per particle quad; with 16-bit indices, maxParticles*4 must stay below
            // 65536, so at most 16384 particles.
            this.iBuffer = new IndexBuffer(gDevice, IndexElementSize.SixteenBits, _maxParticles * 6, BufferUsage.WriteOnly);
            UInt16[] indices=new UInt16[_maxParticles*6];
            for(int i=0; i<_maxParticles;i++)
            {
                // Each quad is split into triangles (0,1,2) and (0,2,3), matching the corner order
                // set in addParticles.
                indices[i * 6] = (UInt16)(i * 4);
                indices[i * 6+1] = (UInt16)(i * 4 + 1);
                indices[i * 6+2] = (UInt16)(i * 4 + 2);
                indices[i * 6+3] = (UInt16)(i * 4);
                indices[i * 6+4] = (UInt16)(i * 4 + 2);
                indices[i * 6+5] = (UInt16)(i * 4 + 3);
            }
            this.iBuffer.SetData<UInt16>(indices);
            _alive = startImmediately;
            _active = true;
        }
        /// <summary>
        /// Update emitter istance and particle physics placing them on the correct world position. Run in update thread.
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void update(GameTime gameTime)
        {
            // Age keeps running while inactive, because death timing and particle lifetimes are
            // measured against it.
            _age += (float)gameTime.ElapsedGameTime.TotalSeconds;
            removeDeadParticles();
            // Only a live emitter that is not hidden moves and fires particles.
            if (_active && _alive && !_hidden)
            {
                _position += _velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Catches up on every interval missed in a long frame; with interval 0.05 and a
                // 0.12 s frame, about two or three particles are queued at once.
                while (creationTimer <= 0)
                {
                    newParticlesCount++;
                    creationTimer += _creationInterval;
                }
                if (newParticlesCount > 0)
                    addParticles();
                // The timer is reduced after emission, so the first update emits at once because
                // the timer starts at zero.
                creationTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else if (_isDying)
                if (this.Age - _deathTimer > this.particlesLife) _alive = false;
        }
        /// <summary>
        /// Add missing particles as from LockIndex to CreationIndex and reset the VB with new data. Doing things sequentially simplify a lot efficency.
        /// </summary>
        public virtual void addParticles()
        {
            // Start slot and count are kept so that only the newly written range is uploaded
            // afterwards.
            int tmpCreationIndex = _creationIndex;
            int tmpNewParticlesCount = newParticlesCount;
            while (newParticlesCount > 0)
            {
                // The ring is full when the creation slot catches the oldest live slot, so the
                // oldest particle is dropped to make room.
                if (_creationIndex == _lockIndex && _aliveParticles > 0)
                {
                    //Particles are full
                    _lockIndex++;
                    if (_lockIndex >= _maxParticles) _lockIndex = 0;
                    _aliveParticles--;
                }
                //Set new particles corners
                particles[_creationIndex * 4].corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(-1, -1);
                particles[_creationIndex * 4 + 1].corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(1, -1);
                particles[_creationIndex * 4 + 2].corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(1, 1);
                particles[_creationIndex * 4 + 3].corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(-1, 1);
                //Setup particle using VB option data or different methods inside derived classes, triggered at this point
                setupParticle();
                // Slots form a ring of maxParticles entries; the index wraps to 0 after the last
                // slot.
                _creationIndex++;

                if (_creationIndex >= _maxParticles) _creationIndex = 0;
                newParticlesCount--;
                _aliveParticles++;
            }
            // A burst larger than the ring rewrote every slot, so the whole ring is uploaded.
            tmpNewParticlesCount = Math.Min(tmpNewParticlesCount, _maxParticles);
            //Sets the added VB data, checking if we're wrapping around VB boundaries
            if (tmpCreationIndex + tmpNewParticlesCount <= _maxParticles)
            {
                // Offsets are in bytes, with 36 bytes per vertex, and this size must equal the
                // Particle vertex layout. NoOverwrite leaves vertices already being drawn
                // untouched.
                vBuffer.SetData<Particle>(tmpCreationIndex * 4 * Particle.size, particles, tmpCreationIndex * 4, tmpNewParticlesCount * 4, Particle.size, SetDataOptions.NoOverwrite);
            }
            else
            {
                // Slots that wrapped past the end; with 100 slots, start 98 and 5 new, 3 go at the
                // buffer start and 2 at the end.
                int firstPortionSize = tmpCreationIndex + tmpNewParticlesCount - _maxParticles;
                tmpNewParticlesCount -= firstPortionSize;
                //Setup second half of the VB
                if (tmpNewParticlesCount > 0)
                    vBuffer.SetData<Particle>(tmpCreationIndex * 4 * Particle.size, particles, tmpCreationIndex * 4, tmpNewParticlesCount * 4, Particle.size, SetDataOptions.NoOverwrite);
                //Setup first half
                vBuffer.SetData<Particle>(0, particles, 0, firstPortionSize * 4, Particle.size, SetDataOptions.NoOverwrite);
            }
        }
        /// <summary>
        /// Setup a single particle following what this specific instance want.
        /// </summary>
        protected virtual void setupParticle()
        {
            // All four corners share the same data; only corner tells them apart, so the quad can
            // be expanded when it is drawn.
            for (int j = 0; j < 4; j++)
            {
                particles[_creationIndex * 4 + j].position = _position;
                particles[_creationIndex * 4 + j].velocity = _particlesVelocity * _emitDirection + _velocity;
                particles[_creationIndex * 4 + j].creationTime = this._age;
                particles[_creationIndex * 4 + j].color = _emitColor;
            }
        }
        /// <summary>
        /// Update the index only, not the VB (since it is setup only at new particles). Run update thread.
        /// </summary>
        public virtual void removeDeadParticles()
        {
            // Advances past expired particles from the oldest one, and stops when none is alive.
            while (_aliveParticles > 0 && (_age - particles[_lockIndex * 4].creationTime) >= particlesLife)
            {
                _lockIndex++;
                if (_lockIndex >= _maxParticles) _lockIndex = 0;
                _aliveParticles--;
            }
        }
        /// <summary>
        /// Kill this emitter instance. This instance then must be setted on inactive state.
        /// </summary>
        public virtual void killEmitter()
        {
            // Only marks the start of death; update clears alive after particlesLife seconds more.
            _isDying = true;
            _deathTimer = _age;
            _active = false;
        }
        /// <summary>
        /// Fire a specific burst of particles. Be aware to not fire down particles of this emitter.
        /// </summary>
        /// <param name="particlesNumber"></param>
        public virtual void fireParticles(short particlesNumber)
        {
            // Replaces any queued count instead of adding to it. A burst larger than maxParticles
            // overwrites live particles in ring order.
            newParticlesCount = particlesNumber;
            addParticles();
        }
        public virtual void recycle(Vector3 position, Color color)
        {
        }
        #endregion
    }
}
