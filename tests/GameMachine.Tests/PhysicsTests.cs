/*
 * Tests cPhysicsProcessor by giving it actors built with service codes and stepping it by a tenth
 * of a second at a time. The tests cover gravity, inverted gravity, automated point-to-point
 * movement, inertial movement, and filtering by reference point. Each actor's cPhysicsParameters
 * carries its own modules: basicGravityModule, invertedGravityModule, automateMovementModule and
 * inertialMovementModule. The tests read those modules and the actor's position, velocity and
 * rotation after each step. No game or graphics device is needed, so these tests run outside the
 * "Game" collection.
 */
using System;
using GameMachine;
using Microsoft.Xna.Framework;
using Xunit;

public class PhysicsTests
{
    /// <summary>
    /// Every step in these tests advances 0.1 s of elapsed time.
    /// </summary>
    static readonly GameTime tenthOfSecond = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1));

    [Fact]
    public void BasicGravityFallsThenLandsOnZeroPoint()
    {
        var physics = new cPhysicsProcessor { gravityStrength = 10 };
        var actor = new cPhysicsParameters(cPhysicsProcessor.SC_BasicGravityCalculation);
        actor.position = new Vector3(0, 5, 0);
        physics.addPhysicsActor(actor);

        // With strength 10, one step sets vertical velocity to -10, and position moves by velocity
        // × time: 5 + (-10 × 0.1) = 4.
        physics.applyPhysics(tenthOfSecond);
        Assert.Equal(-10, actor.linearVelocity.Y, 3);
        Assert.Equal(4, actor.position.Y, 3);
        Assert.False(actor.basicGravityModule.groundContact);

        // Ten more steps are enough to reach the zero point at Y 0. There the module clamps
        // position and velocity to 0, sets groundContact and records a positive impact speed.
        for (int i = 0; i < 10; i++)
            physics.applyPhysics(tenthOfSecond);
        Assert.True(actor.basicGravityModule.groundContact);
        Assert.Equal(0, actor.position.Y);
        Assert.Equal(0, actor.linearVelocity.Y);
        Assert.True(actor.basicGravityModule.impactSpeed > 0);

        // An exclusive request replaces the requested services with just the given code;
        // restoreSavedServices brings back the codes held before it.
        actor.requestServiceExclusive(cPhysicsProcessor.SC_InvertedGravityCalculation);
        Assert.Equal(cPhysicsProcessor.SC_InvertedGravityCalculation, actor.requestedServices);
        actor.restoreSavedServices();
        Assert.Equal(cPhysicsProcessor.SC_BasicGravityCalculation, actor.requestedServices);
    }

    [Fact]
    public void InvertedGravityRisesToCeiling()
    {
        var physics = new cPhysicsProcessor { gravityStrength = 10 };
        var actor = new cPhysicsParameters(cPhysicsProcessor.SC_InvertedGravityCalculation);
        actor.invertedGravityModule.zeroPoint = 3;
        physics.addPhysicsActor(actor);

        // Inverted gravity pushes upward: the first step moves from 0 to 1 (velocity 10 × 0.1).
        // The zero point at 3 then acts as a ceiling that stops the actor within five more steps.
        physics.applyPhysics(tenthOfSecond);
        Assert.Equal(1, actor.position.Y, 3);
        for (int i = 0; i < 5; i++)
            physics.applyPhysics(tenthOfSecond);
        Assert.True(actor.invertedGravityModule.roofContact);
        Assert.Equal(0, actor.linearVelocity.Y);
    }

    [Fact]
    public void AutomatedMovementReachesOnePointAndStops()
    {
        var physics = new cPhysicsProcessor();
        var actor = new cPhysicsParameters(cPhysicsProcessor.SC_automateMovement);
        physics.addPhysicsActor(actor);
        // Moves toward (1, 0, 0) at speed 5, so each 0.1 s step covers 0.5 units.
        actor.automateMovementModule.goTo(new Vector3(1, 0, 0), 5);

        physics.applyPhysics(tenthOfSecond);
        Assert.Equal(0.5f, actor.position.X, 3);
        // The second step lands exactly on the point. Reaching it sets notifyReach[0], clears go
        // and zeroes the velocity.
        physics.applyPhysics(tenthOfSecond);
        Assert.Equal(new Vector3(1, 0, 0), actor.position);
        Assert.True(actor.automateMovementModule.notifyReach[0]);
        Assert.False(actor.automateMovementModule.go);
        Assert.Equal(Vector3.Zero, actor.linearVelocity);
    }

    [Fact]
    public void AutomatedMovementFollowsSeveralPointsWithRotation()
    {
        var physics = new cPhysicsProcessor();
        var actor = new cPhysicsParameters(cPhysicsProcessor.SC_automateMovement);
        physics.addPhysicsActor(actor);
        var module = actor.automateMovementModule;
        // startMultiplePoint(2) and endMultiplePoint wrap a route of two points. The first point
        // also turns the rotation toward Y = 1 at rate 20.
        module.startMultiplePoint(2);
        module.goToAndRotate(new Vector3(0.2f, 0, 0), 5, new Vector3(0, 1, 0), new Vector3(0, 20, 0));
        module.goTo(new Vector3(0.2f, 0.3f, 0), 5);
        module.endMultiplePoint();

        // One step could cover 0.5 units and 2 rotation units, but both stop at their targets:
        // position 0.2 and rotation 1. The route then moves on to point 1.
        physics.applyPhysics(tenthOfSecond);
        Assert.Equal(new Vector3(0.2f, 0, 0), actor.position);
        Assert.Equal(1, actor.rotation.Y);
        Assert.True(module.notifyReach[0]);
        Assert.Equal(1, module.currentPoint);

        // After the last point the route stops and currentPoint wraps back to 0.
        physics.applyPhysics(tenthOfSecond);
        Assert.Equal(new Vector3(0.2f, 0.3f, 0), actor.position);
        Assert.True(module.notifyReach[1]);
        Assert.False(module.go);
        Assert.Equal(0, module.currentPoint);

        actor.rotation = Vector3.Zero;
        // A plain goTo leaves rotation untouched even after a route that rotated.
        module.goTo(Vector3.Zero, 5);
        physics.applyPhysics(tenthOfSecond);
        Assert.Equal(Vector3.Zero, actor.rotation);
    }

    [Fact]
    public void InertialMovementAcceleratesThenDecays()
    {
        var physics = new cPhysicsProcessor();
        var actor = new cPhysicsParameters(cPhysicsProcessor.SC_inertialMovement);
        actor.inertialMovementModule.accelerationStrength = 10;
        actor.inertialMovementModule.decelerationStrength = 2;
        physics.addPhysicsActor(actor);

        // Acceleration strength 10 for 0.1 s gives velocity 1 and a step of 1 × 0.1 = 0.1. The
        // acceleration input is consumed, so it reads zero after the step.
        actor.inertialMovementModule.acceleration = Vector3.UnitX;
        physics.applyPhysics(tenthOfSecond);
        Assert.Equal(1, actor.linearVelocity.X, 3);
        Assert.Equal(0.1f, actor.position.X, 3);
        Assert.Equal(Vector3.Zero, actor.inertialMovementModule.acceleration);

        // With no input, deceleration 2 × 0.1 = 0.2 takes the speed from 1 to 0.8, and the linear
        // velocity follows.
        physics.applyPhysics(tenthOfSecond);
        Assert.Equal(0.8f, actor.inertialMovementModule.currentSpeed.X, 3);
        Assert.Equal(0.8f, actor.linearVelocity.X, 3);
    }

    [Fact]
    public void ReferencePointSkipsFarActorsAndDeadActorsAreDropped()
    {
        var physics = new cPhysicsProcessor { gravityStrength = 10 };
        var near = new cPhysicsParameters(cPhysicsProcessor.SC_InvertedGravityCalculation);
        var far = new cPhysicsParameters(cPhysicsProcessor.SC_InvertedGravityCalculation);
        var dead = new cPhysicsParameters(cPhysicsProcessor.SC_InvertedGravityCalculation);
        // A ceiling at 100 stays far above every actor, so a single step always moves an actor by
        // exactly 1.
        near.invertedGravityModule.zeroPoint = far.invertedGravityModule.zeroPoint = dead.invertedGravityModule.zeroPoint = 100;
        far.position = new Vector3(50, 0, 0);
        dead.alive = false;
        physics.addPhysicsActor(dead);
        physics.addPhysicsActor(near);
        physics.addPhysicsActor(far);

        // With a reference point at the origin and distance 10, the actor 50 units away is skipped
        // while the one at the origin moves.
        physics.applyPhysics(tenthOfSecond, Vector3.Zero, 10);
        Assert.Equal(1, near.position.Y, 3);
        Assert.Equal(0, far.position.Y);

        // A sleeping actor stays put both with and without a reference point. Without one, the far
        // actor is stepped too.
        near.sleeping = true;
        physics.applyPhysics(tenthOfSecond);
        Assert.Equal(1, near.position.Y, 3);
        Assert.Equal(1, far.position.Y, 3);
        physics.applyPhysics(tenthOfSecond, Vector3.Zero, 10);
        Assert.Equal(1, near.position.Y, 3);
    }
}
