/*
 * Emits a halo of particles where a sphere crosses the faces of an axis-aligned cube centred on
 * cubePosition. Each update ages the emitter and drops dead particles. While the emitter is
 * active, alive and shown, it turns the elapsed creation intervals into a count of new particles.
 * Before it emits, it works out, for each face plane the sphere reaches, the radius of the circle
 * the plane cuts from the sphere and the signed distance from the sphere centre to the plane.
 * setupParticle places each new particle on the right face's circle and steps an angle so that
 * successive particles walk round the ring.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using GameMachine;

namespace GameMachine
{
    
    public class cCubeSphereIntersectionHaloEmitterInstance : cEmitterInstance
    {
        protected float _emissionOffset;

        protected Random randomNumber;
        
        //halo Module Parameters
        protected Vector3 cubePosition;
        protected Vector3 spherePosition;
        protected  float cubeEdgeLength;
        protected float sphereRadius;

        //emitted particles particular characteristics
        protected Vector3 topBrush, bottomBrush, leftBrush, rightBrush;
        protected float topLimit, bottomLimit, rightLimit, leftLimit;
        protected float topAngle, bottomAngle, leftAngle, rightAngle;

        public cCubeSphereIntersectionHaloEmitterInstance(Vector3 cubePosition, Vector3 spherePosition,float cubeEdgeLength, float sphereRadius)
            : base(Vector3.Zero, Vector3.Zero, Vector3.Zero, 0, Color.Red, 2, 1, 50, 40)
        {
            this.cubePosition = cubePosition;
            this.spherePosition = spherePosition;
            this.cubeEdgeLength = cubeEdgeLength;
            this.sphereRadius = sphereRadius;

            topBrush = new Vector3(0);
            bottomBrush = new Vector3(0);
            leftBrush = new Vector3(0);
            rightBrush = new Vector3(0);

            topAngle = 0;
            bottomAngle = 0;
            leftAngle = 0;
            rightAngle = 0;
        }

        public override void update(GameTime gameTime)
        {
            _age += (float)gameTime.ElapsedGameTime.TotalSeconds;
            removeDeadParticles();
                // Only a live emitter that is not hidden moves and fires particles.
                if (_active && _alive && !_hidden)
                {

                    _position += _velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;                   
                    // Counts one new particle for each creation interval the timer has fallen
                    // below zero. Example: a timer of -0.05 with an interval of 0.02 goes to
                    // -0.03, then -0.01, then 0.01, which gives three particles.
                    while (creationTimer <= 0)
                    {
                        newParticlesCount++;
                        creationTimer += _creationInterval;                                              
                    }
                    if (newParticlesCount > 0)
                    {
                        //define brushs
                        topBrush = Vector3.Zero;
                        // The brushes are cleared before each emission because the face tests
                        // below add to them with +=.
                        bottomBrush = Vector3.Zero;
                        rightBrush = Vector3.Zero;
                        leftBrush = Vector3.Zero;

                        // The left face plane is at cubePosition.X - edge/2, and this tests
                        // whether the sphere centre is less than sphereRadius to the right of it.
                        // Example: a cube at 0 with edge 2 and a sphere at X -0.5 with radius 1
                        // give a distance of 0.5; acos(0.5) ≈ 1.047 and its sine ≈ 0.866, so
                        // leftBrush.Y becomes 0.866.
                        if ((spherePosition.X - (cubePosition.X  - cubeEdgeLength * 0.5f)) < sphereRadius)
                        {
                            // adjaCath equals the centre-to-plane distance tested above. Math.Acos
                            // returns NaN outside -1..1, so the result is a number only while that
                            // distance lies within sphereRadius on either side of the plane.
                            float adjaCath = ((cubeEdgeLength/2) - (cubePosition.X - spherePosition.X));
                            // The face cuts the sphere on a circle of radius
                            // sphereRadius * sin(acos(distance / sphereRadius)).
                            float angleBoutA = (float)Math.Acos(adjaCath / sphereRadius);
                            leftBrush.Y += sphereRadius * (float)Math.Sin(angleBoutA);
                        }
                        // Mirrors the left test for the plane at cubePosition.X + edge/2,
                        // measuring from that plane back to the sphere centre.
                        if ((cubePosition.X + cubeEdgeLength * 0.5f - spherePosition.X) < sphereRadius)
                        {
                            float adjaCath = ((cubeEdgeLength/2) - (spherePosition.X - cubePosition.X));
                            float angleBoutA = (float)Math.Acos(adjaCath / sphereRadius);                          
                            rightBrush.Y += sphereRadius * (float)Math.Sin(angleBoutA);                         
                        }
                        if ((spherePosition.Y - (cubePosition.Y - cubeEdgeLength * 0.5f)) < sphereRadius)
                        {
                            float adjaCath = ((cubeEdgeLength/2) - (cubePosition.Y - spherePosition.Y));
                            float angleBoutA = (float)Math.Acos(adjaCath / sphereRadius);                         
                            bottomBrush.Y += sphereRadius * (float)Math.Sin(angleBoutA);
                        }
                        // Same test against the top plane; this one writes its radius into the X
                        // component of topBrush.
                        if ((cubePosition.Y  + cubeEdgeLength * 0.5f- spherePosition.Y) < sphereRadius)
                        {
                            float adjaCath = ((cubeEdgeLength/2) - (spherePosition.Y - cubePosition.Y));
                            float angleBoutA = (float)Math.Acos(adjaCath / sphereRadius);                          
                            topBrush.X += sphereRadius * (float)Math.Sin(angleBoutA);
                        }

                        // Signed distances from the sphere centre to each face plane, positive
                        // while the centre is on the cube's side of it. Example: a cube at Y 0
                        // with edge 2 and a sphere at Y 0.5 give a topLimit of 0.5 and a
                        // bottomLimit of 1.5.
                        topLimit = cubePosition.Y + cubeEdgeLength * 0.5f - spherePosition.Y;
                        bottomLimit = spherePosition.Y - (cubePosition.Y - cubeEdgeLength * 0.5f);
                        rightLimit = cubePosition.X + cubeEdgeLength * 0.5f - spherePosition.X;
                        leftLimit = spherePosition.X - (cubePosition.X - cubeEdgeLength * 0.5f);

                        this.addParticles();
                    }
                    // The timer drops by the frame time after emission, so the next frame's loop
                    // counts the intervals this frame used up.
                    creationTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
                else if (_isDying)
                {
                    // A dying emitter stays alive until more than particlesLife seconds have
                    // passed since _deathTimer.
                    if (Age - _deathTimer > particlesLife)
                    {
                        _alive = false;
                    }
                }
        }
        protected override void setupParticle()
        {                     
            // rightBrush has only a Y offset, so turning it about the X axis sweeps it round a
            // circle in the YZ plane, which is parallel to the right face. With rightAngle at π/2,
            // (0, 0.866, 0) becomes (0, 0, 0.866).
            Vector3 brush = Vector3.Transform(rightBrush, Quaternion.CreateFromAxisAngle(Vector3.UnitX,rightAngle));
            // Each particle takes four consecutive slots, one per quad corner, starting at
            // _creationIndex * 4.
            for (int i = 0; i < 4; i++)
            {              
                 // Places the particles on the cube's right face plane, on the ring of radius
                 // rightBrush around the sphere's centre, turned by rightAngle.
                 particles[_creationIndex * 4 + i].position = spherePosition + Vector3.UnitX * (cubeEdgeLength * 0.5f - (spherePosition.X - cubePosition.X))   + brush;
                 particles[_creationIndex * 4 + i].velocity = Vector3.Zero;
                 // Stamping the emitter's current age lets each particle's age be measured against
                 // _age later.
                 particles[_creationIndex * 4 + i].creationTime = _age;
                 particles[_creationIndex * 4 + i].color = _emitColor;
            }         
            // Moves the angle on once per particle, so its four vertices share one angle.
            rightAngle += 0.15f;
        }

    }
}
