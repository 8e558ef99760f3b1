/*
 * Steps a list of physics actors, each carrying a requestedServices bit mask that picks which
 * modules run. applyPhysics visits every actor: it steps those that are alive and awake,
 * optionally only within a distance of a reference point, and removes dead ones. applyPhysicSingle
 * runs the selected modules in a fixed order: basic gravity, inverted gravity, automated waypoint
 * movement and inertial movement. It then integrates: acceleration is added to velocity, velocity
 * times elapsed seconds moves the position, tiny velocities are zeroed and acceleration is
 * cleared. The modules only write linearAcceleration and linearVelocity before that final step, so
 * changing the order changes what each one sees.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public class cPhysicsProcessor
    {
        /// <summary>
        /// Below this speed, velocities are snapped to zero.
        /// </summary>
        private const float minimumSpeedThreshold = 0.01f; //units/s
        /// <summary>
        /// At zero, contact happens exactly at the module's zeroPoint.
        /// </summary>
        private const float contactThreshold = 0.0f;

        //service constants
        public const byte SC_BasicGravityCalculation	= 0x80;
        /// <summary>
        /// Each service is one bit and is tested with (mask &amp; flag) == flag. For example, 0x80
        /// | 0x08 = 0x88 requests basic gravity and inertial movement together.
        /// </summary>
        public const byte SC_friction = 0x40;
        public const byte SC_strengthAbsorbtion = 0x20;
        public const byte SC_inertialRotation = 0x10;
        public const byte SC_inertialMovement = 0x08;
        public const byte SC_automateMovement = 0x04;
        public const byte SC_characterMovement = 0x02;
        public const byte SC_InvertedGravityCalculation = 0x01;

        //standard physics parameters
        public float gravityStrength { get; set; }
        bool gravityActivated;
        List<cPhysicsParameters> physicsActors;
        int guidCount = 1;

        public cPhysicsProcessor()
        {
            physicsActors = new List<cPhysicsParameters>();
        }
        //physicsActors allways have physics parameters accessible byt the external world
        public void addPhysicsActor(cPhysicsParameters physicObject)
        {
            // There is no duplicate check; an actor added twice is stepped twice on each call.
            physicsActors.Add(physicObject);         
        }
      
        #region Gravity

        private void applyBasicGravity(cPhysicsParameters param,float elapsedSeconds )
        {        
            // Predicts the next Y from the current velocity plus acceleration over the step. If
            // that is still above the ground plane, the actor is airborne; otherwise it is snapped
            // onto the plane.
            if (param.position.Y + (param.linearVelocity.Y + param.linearAcceleration.Y) * elapsedSeconds > param.basicGravityModule.zeroPoint + contactThreshold)
            {
                //the object don't hit the ground

                param.basicGravityModule.groundContact = false;
                // impactSpeed is reset while airborne, so the next landing records a fresh value.
                param.basicGravityModule.impactSpeed = 0;
                // applyPhysicSingle adds linearAcceleration to linearVelocity without scaling by
                // elapsed time, so gravityStrength acts as a change in velocity on each step.
                param.linearAcceleration.Y -= gravityStrength;                
            }
            else
            {
                //object hit the ground
                param.position.Y = param.basicGravityModule.zeroPoint;
                param.basicGravityModule.groundContact = true;
               
                // Vertical speed is only cancelled when moving downward, so an upward launch from
                // the ground is kept.
                if ((param.linearVelocity.Y) < 0)
                {
                    // Clears the inertial module's vertical speed too, so its later deceleration
                    // does not change linearVelocity.Y.
                    if (((param.requestedServices & SC_inertialMovement) == SC_inertialMovement))
                    {                        
                       param.inertialMovementModule.currentSpeed.Y = 0;
                    }
                    // Only the first contact step records the speed, while impactSpeed is still 0.
                    // Example: landing at -3 stores 3.
                    if (param.basicGravityModule.impactSpeed == 0)
                        param.basicGravityModule.impactSpeed = Math.Abs(param.linearVelocity.Y);
                    param.linearVelocity.Y = 0;
                }
            }
        }

        private void applyInvertedGravity(cPhysicsParameters param)
        {          

            // Unlike basic gravity, this tests the current position without predicting the next
            // one.
            if (param.position.Y  < param.invertedGravityModule.zeroPoint + contactThreshold)
            {
                //the object doesn't hit the ceiling
                param.invertedGravityModule.roofContact = false;           
                param.linearAcceleration.Y += gravityStrength;    
               
            }
            else
            {
                //object hits the ceiling
                param.position.Y = param.invertedGravityModule.zeroPoint;
                param.invertedGravityModule.roofContact = true;

                // Only upward velocity is cancelled on touching the ceiling, so the actor can
                // still move away from it.
                if (param.linearVelocity.Y> 0)
                {
                    param.linearVelocity.Y = 0;
                }
            }
        }

        #endregion

        public void applyPhysicSingle(cPhysicsParameters actor, TimeSpan gameTime)
        {
            // Saved before any module runs, so it holds the position from the start of this step.
            actor.lastPosition = actor.position;

            if ((actor.requestedServices & SC_BasicGravityCalculation) == SC_BasicGravityCalculation)
            {
                applyBasicGravity(actor, (float)gameTime.TotalSeconds);
            }

            // Both gravity flags can be set together, and then both add to linearAcceleration.
            if ((actor.requestedServices & SC_InvertedGravityCalculation) == SC_InvertedGravityCalculation)
            {
                applyInvertedGravity(actor);
            }

            //apply automated movements ***********
            if ((actor.requestedServices & SC_automateMovement) == SC_automateMovement)
            {               
                if (actor.automateMovementModule.go)
                {                    
                    // locked stays true while this block runs and is cleared at its end.
                    actor.automateMovementModule.locked = true;    
                
                int currentPoint = actor.automateMovementModule.currentPoint;

                // Clamps the index to the last target. With three targets, a currentPoint of 5
                // uses index 2.
                if (currentPoint >= actor.automateMovementModule.targetPosition.Length)
                {
                    currentPoint = actor.automateMovementModule.targetPosition.Length - 1;
                }


                //op for position
                if (actor.position != actor.automateMovementModule.targetPosition[currentPoint])
                {
                    actor.automateMovementModule.previousTarget = actor.automateMovementModule.targetPosition[currentPoint];

                    // The position differs from the target here, so the distance is positive and
                    // Normalize has a non-zero vector to work on.
                    Vector3 deplacement = actor.automateMovementModule.targetPosition[currentPoint] - actor.position;
                    float distance = deplacement.Length();
                    deplacement.Normalize();
                 
                        // Snaps to the target when this step's travel would reach or pass it.
                        // Example: a distance of 0.5, a speed of 10 and a step of 0.1 s give 1.0 ≥
                        // 0.5, so the actor snaps.
                        if (((actor.linearVelocity + actor.automateMovementModule.movementSpeed[currentPoint] * deplacement) * (float)gameTime.TotalSeconds).Length() >= distance)
                        {
                            actor.position = actor.automateMovementModule.targetPosition[currentPoint];
                            actor.automateMovementModule.cumulatedSpeed = Vector3.Zero;
                            actor.automateMovementModule.positionReached = true;
                        }
                        else
                        {
                            // cumulatedSpeed grows by movementSpeed on each step the target is not
                            // reached, so a speed of 2 gives 2, 4, 6 along the direction.
                            actor.automateMovementModule.cumulatedSpeed += actor.automateMovementModule.movementSpeed[currentPoint] * deplacement;
                        }
                    
                    // Replaces velocity and clears acceleration, so gravity added earlier in this
                    // step does not move an actor under automated movement. After a snap,
                    // cumulatedSpeed is zero and the actor stops.
                    actor.linearAcceleration = Vector3.Zero;
                    actor.linearVelocity = actor.automateMovementModule.cumulatedSpeed;
                }
                else
                {
                    actor.automateMovementModule.positionReached = true;
                }

                //op for rotation                

                if (actor.automateMovementModule.needRotation)
                {
                    // Each axis moves by its speed times elapsed seconds and counts as done once
                    // it equals its target.
                    bool xRotDone = false;
                    bool yRotDone = false;
                    bool zRotDone = false;


                    //check the x axis
                    if (actor.automateMovementModule.targetRotation[currentPoint].X != actor.rotation.X)
                    {
                        actor.rotation.X += actor.automateMovementModule.xRotSpeed[currentPoint] * (float)gameTime.TotalSeconds;

                        // Clamps to the target when the step overshoots in the direction of the
                        // speed, or when the speed is zero. Example: X 0, target 1, speed 4 and a
                        // 0.3 s step give 1.2, which is clamped to 1.
                        if ((actor.automateMovementModule.xRotSpeed[currentPoint] > 0 && actor.rotation.X > actor.automateMovementModule.targetRotation[currentPoint].X) ||
                                (actor.automateMovementModule.xRotSpeed[currentPoint] < 0 && actor.rotation.X < actor.automateMovementModule.targetRotation[currentPoint].X) ||
                                (actor.automateMovementModule.xRotSpeed[currentPoint] == 0))
                        {
                            actor.rotation.X = actor.automateMovementModule.targetRotation[currentPoint].X;
                            xRotDone = true;
                        }
                    }
                    else
                    {
                        xRotDone = true;
                    }

                    //check the y axis
                    if (actor.automateMovementModule.targetRotation[currentPoint].Y != actor.rotation.Y)
                    {
                        actor.rotation.Y += actor.automateMovementModule.yRotSpeed[currentPoint] * (float)gameTime.TotalSeconds;

                        if ((actor.automateMovementModule.yRotSpeed[currentPoint] > 0 && actor.rotation.Y > actor.automateMovementModule.targetRotation[currentPoint].Y) ||
                              (actor.automateMovementModule.yRotSpeed[currentPoint] < 0 && actor.rotation.Y < actor.automateMovementModule.targetRotation[currentPoint].Y) ||
                              (actor.automateMovementModule.yRotSpeed[currentPoint] == 0))
                        {
                            actor.rotation.Y = actor.automateMovementModule.targetRotation[currentPoint].Y;
                            yRotDone = true;
                        }
                    }
                    else
                    {
                        yRotDone = true;
                    }
                    //check the z axis
                    if (actor.automateMovementModule.targetRotation[currentPoint].Z != actor.rotation.Z)
                    {
                        actor.rotation.Z = actor.rotation.Z +actor.automateMovementModule.zRotSpeed[currentPoint] * (float)gameTime.TotalSeconds;

                        if ((actor.automateMovementModule.zRotSpeed[currentPoint] > 0 && actor.rotation.Z > actor.automateMovementModule.targetRotation[currentPoint].Z) ||
                              (actor.automateMovementModule.zRotSpeed[currentPoint] < 0 && actor.rotation.Z < actor.automateMovementModule.targetRotation[currentPoint].Z) ||
                              (actor.automateMovementModule.zRotSpeed[currentPoint] == 0))
                        {
                            actor.rotation.Z = actor.automateMovementModule.targetRotation[currentPoint].Z;
                            zRotDone = true;
                        }
                    }
                    else
                    {
                        zRotDone = true;
                    }

                    // rotationReached is set only when all three axes are done.
                    if (xRotDone)
                    {
                        if (yRotDone)
                        {
                            if (zRotDone)
                            {
                                actor.automateMovementModule.rotationReached = true;
                            }
                        }
                    }
                }

                    // A waypoint is complete when the position is reached and either no rotation
                    // is needed or the rotation is also reached.
                    if ((actor.automateMovementModule.positionReached && !actor.automateMovementModule.needRotation) || (actor.automateMovementModule.positionReached && actor.automateMovementModule.needRotation && actor.automateMovementModule.rotationReached))
                         {
                             // notifyReach is only set here, so it stays true for that waypoint
                             // after later steps.
                             actor.automateMovementModule.notifyReach[currentPoint] = true;
                             actor.automateMovementModule.currentPoint++;
                             actor.automateMovementModule.positionReached = false;
                             actor.automateMovementModule.rotationReached = false;
                             // After the last waypoint, movement stops, velocity is zeroed and the
                             // index rewinds to 0 for a later run.
                             if (actor.automateMovementModule.currentPoint == actor.automateMovementModule.pointCount)
                             {
                                 actor.automateMovementModule.go = false;
                                 actor.linearVelocity = Vector3.Zero;
                                 actor.automateMovementModule.currentPoint = 0;
                             }                             
                         }
                    

                    actor.automateMovementModule.locked = false;                
                }
            }
            
            if ((actor.requestedServices & SC_inertialMovement) == SC_inertialMovement)
            {
                // Scales the frame's input. Example: an acceleration of (1,0,0), a 0.016 s step
                // and a strength of 50 give 0.8 along X.
                Vector3 frameAcceleration = actor.inertialMovementModule.acceleration * (float)gameTime.TotalSeconds * actor.inertialMovementModule.accelerationStrength;
                if (frameAcceleration != Vector3.Zero)
                {
                    //acceleration affects the current speed
                    actor.inertialMovementModule.currentSpeed += frameAcceleration;
                    //also acceleration affect the linearVelocity on the current Frame
                    //so we dont wait the end current of the frame to affect it
                    actor.linearVelocity += frameAcceleration;
                }
                else
                {
                    //decelerate
                    Vector3 lastSpeed = actor.inertialMovementModule.currentSpeed;
                    // Multiplies the speed by (1 - decelerationStrength × dt). A strength of 5 and
                    // a 0.02 s step give × 0.9, so a speed of 10 becomes 9 and linearVelocity
                    // loses 1.
                    actor.inertialMovementModule.currentSpeed *= 1 - actor.inertialMovementModule.decelerationStrength * (float)gameTime.TotalSeconds;
                    //the linearVelocity must be affected by the current value of the inertial speed
                    //the deceleration is considered to have a direct impact on the speed
                    //after that it is not reconsidered
                    actor.linearVelocity -= (lastSpeed - actor.inertialMovementModule.currentSpeed);

                    // The snap to zero changes currentSpeed only, not linearVelocity.
                    if (actor.inertialMovementModule.currentSpeed.Length() < minimumSpeedThreshold)
                    {
                        actor.inertialMovementModule.currentSpeed = Vector3.Zero;
                    }
                }
                
                //reset the acceleration for the next iteration
                actor.inertialMovementModule.acceleration = Vector3.Zero;
            }


            actor.linearVelocity += actor.linearAcceleration;            
            // Position uses the velocity before the threshold check below, so a tiny velocity
            // still moves the actor on this step.
            actor.position += actor.linearVelocity * (float)gameTime.TotalSeconds;
            if (actor.linearVelocity.Length() < minimumSpeedThreshold)
            {
                actor.linearVelocity = Vector3.Zero;                
            }
            // Clearing acceleration means every step starts with no forces from the previous one.
            actor.linearAcceleration = Vector3.Zero;
        }

        /// <summary>
        /// Sleeping actors stay in the list but are not stepped.
        /// </summary>
        public void applyPhysics(GameTime gameTime)
        {
            for (int i = 0; i < physicsActors.Count; i++)
            {                
                if (physicsActors[i].alive && !physicsActors[i].sleeping)
                {
                    applyPhysicSingle(physicsActors[i], gameTime.ElapsedGameTime);                                          
                }
                else if(!physicsActors[i].alive)
                {
                    // Decrementing i makes the actor shifted into slot i get visited next.
                    physicsActors.RemoveAt(i);
                    i--;
                }                   
            }                 
        }

        /// <summary>
        /// Only actors nearer than maxDistance to referencePoint are simulated; sleeping ones are
        /// skipped.
        /// </summary>
        public void applyPhysics(GameTime gameTime, Vector3 referencePoint, float maxDistance)
        {
            // Live actors that are out of range or sleeping stay in the list without being
            // stepped.
            for (int i = 0; i < physicsActors.Count; i++)
            {
                if (physicsActors[i].alive)
                {
                    if (!physicsActors[i].sleeping && (physicsActors[i].position - referencePoint).Length() < maxDistance)
                    {
                        applyPhysicSingle(physicsActors[i], gameTime.ElapsedGameTime); 
                        continue;
                    }
                }
                else
                {
                    physicsActors.RemoveAt(i);
                    i--;
                }
                
            }                
        }

        /// <summary>
        /// Drops all actors without changing gravityStrength.
        /// </summary>
        public void clear()
        {
            physicsActors.Clear();
        }
    }
}
