/*
 * Drives the shared particle engine with each kind of emitter and checks where the particles
 * start, how they move, and how each emitter's ring of particles fills, wraps and empties. Each
 * test registers a "spark" definition with a small white texture, adds emitters to it at a depth,
 * and steps the engine in 0.1 s ticks. The emitter's private particle array is read by reflection;
 * it holds four entries per particle, one per corner, so slot n starts at index n * 4. The last
 * test draws each depth level to a black screen and checks the pixels where the emitters sit.
 */
using System;
using System.Linq;
using System.Reflection;
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[Collection("Game")]
public class ParticleTests
{
    /// <summary>
    /// Every update passes 0.1 s elapsed.
    /// </summary>
    static readonly GameTime tick = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1));
    static readonly Vector3 at = new Vector3(1, 2, 3);

    static Particle[] particles(cEmitterInstance emitter)
    {
        // Reads the emitter's private particle array.
        return (Particle[])typeof(cEmitterInstance).GetField("particles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(emitter);
    }

    /// <summary>
    /// The first particle of a slot, after checking that its four corners agree.
    /// </summary>
    static Particle slot(cEmitterInstance emitter, int index)
    {
        Particle[] p = particles(emitter);
        // All four corner entries of a slot must carry the same position.
        for (int corner = 1; corner < 4; corner++)
            Assert.Equal(p[index * 4].position, p[index * 4 + corner].position);
        return p[index * 4];
    }

    static void near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
    }

    static cParticlesEngine engineWithDefinition(cGameMachine gm, GraphicsDevice device)
    {
        var white = new Texture2D(device, 4, 4);
        white.SetData(Enumerable.Repeat(Color.White, 16).ToArray());
        // The engine is the one shared through cGraphicFXHelper, and "spark" is registered as
        // definition 0.
        cParticlesEngine engine = cGraphicFXHelper.ParticlesEngine;
        engine.addEmitterDefinition(0, white, "spark");
        return engine;
    }

    /// <summary>
    /// Adds the emitter at depth 0 and runs the engine for the given number of ticks.
    /// </summary>
    static T emit<T>(cParticlesEngine engine, T emitter, int ticks) where T : cEmitterInstance
    {
        // addEmitterInstance must hand back the same instance when the definition name is known.
        Assert.Same(emitter, engine.addEmitterInstance("spark", emitter, 0));
        for (int i = 0; i < ticks; i++)
            engine.update(tick);
        return emitter;
    }

    [Fact]
    public void EachEmitterKindPlacesItsParticles()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            cParticlesEngine engine = engineWithDefinition(gm, game.GraphicsDevice);
            // A name with no definition, such as "smoke", gives null.
            Assert.Null(engine.addEmitterInstance("smoke", new cEmitterInstance(at, Vector3.Zero, Vector3.Up, 2, Color.Red, 1, 1, 10, 10), 0));

            // With these settings one tick fires one particle. It starts at the emitter, moves
            // along the direction scaled by speed 2, and has creation time 0.1, the time of the
            // tick.
            var basic = emit(engine, new cEmitterInstance(at, Vector3.Zero, Vector3.Up, 2, Color.Red, 1, 1, 10, 10), 1);
            Particle first = slot(basic, 0);
            Assert.Equal(at, first.position);
            Assert.Equal(new Vector3(0, 2, 0), first.velocity);
            Assert.Equal(Color.Red, first.color);
            Assert.Equal(0.1f, first.creationTime, 4);
            Assert.Equal(1, basic.AliveParticles);

            var cone = emit(engine, new cConeEmitterInstance(at, Vector3.Zero, Vector3.Up, Vector3.Right, 0.5f, 2, 1, Color.Red, 1, 1, 10, 10), 1);
            Vector3 v = slot(cone, 0).velocity;
            // The cone particle keeps speed 2 along Up and gets a sideways part of length 0.5.
            Assert.Equal(2, Vector3.Dot(v, Vector3.Up), 3);
            Assert.Equal(0.5f, new Vector3(v.X, 0, v.Z).Length(), 3);

            var reverse = emit(engine, new cReverseConeEmitterInstance(at, Vector3.Zero, Vector3.Up, Vector3.Right, 0.5f, 2, 3, Color.Red, 1, 1, 10, 10), 1);
            Particle r = slot(reverse, 0);
            // The reverse cone fires from a rim of radius 0.5 in the emitter's flat plane. It aims
            // inwards and up, at speed 3.
            Vector3 rim = r.position - at;
            Assert.Equal(0.5f, rim.Length(), 3);
            Assert.Equal(0, rim.Y, 3);
            near(3 * Vector3.Normalize(-rim + Vector3.Up * 2), r.velocity);

            var omni = emit(engine, new cOmniEmitterInstance(at, 1.5f, Vector3.Zero, 4, Color.Red, 1, 1, 10, 10), 1);
            Particle o = slot(omni, 0);
            // The omni particle starts on a sphere of radius 1.5 and moves outwards from the
            // centre at speed 4.
            Assert.Equal(1.5f, (o.position - at).Length(), 3);
            near((o.position - at) / 1.5f * 4, o.velocity);

            var cube = emit(engine, new cOmniCubeEmitterInstance(at, 1, 0.3f, Vector3.Zero, 2, Color.Red, 1, 1, 10, 10), 3);
            for (int i = 0; i < 3; i++)
            {
                Particle c = slot(cube, i);
                Vector3 offset = c.position - at;
                // The cube particles start within 0.3 of the centre on each axis and move at speed
                // 2.
                Assert.True(Math.Abs(offset.X) <= 0.3001f && Math.Abs(offset.Y) <= 0.3001f && Math.Abs(offset.Z) <= 0.3001f);
                Assert.Equal(2, c.velocity.Length(), 3);
            }

            var lamp = emit(engine, new cLampEmitterInstance(at, 2, Vector3.Zero, 1, Color.Red, 1, 1, 10, 10), 1);
            // The lamp's first particle sits offset 2 along X and moves at speed 1 along X. After
            // Offset is set to 5, the next particle fired sits 5 away.
            near(at + new Vector3(2, 0, 0), slot(lamp, 0).position);
            near(new Vector3(1, 0, 0), slot(lamp, 0).velocity);
            lamp.Offset = 5;
            engine.update(tick);
            Assert.Equal(5, (slot(lamp, 1).position - at).Length(), 3);

            var orbital = emit(engine, new cOrbitalEmitterInstance(at, Vector3.Zero, 3, Vector3.One, 2, Color.Red, 1, 1, 10, 10), 1);
            // After one 0.1 s tick the orbital particle is at the angle 0.2, which is 2 × 0.1, on
            // a radius of 3. It has no velocity.
            near(at + 3 * new Vector3((float)Math.Cos(0.2), (float)Math.Sin(0.2), (float)Math.Sin(0.2)), slot(orbital, 0).position);
            Assert.Equal(Vector3.Zero, slot(orbital, 0).velocity);

            var ray = emit(engine, new cRayEmitterInstance(at, Vector3.Zero, Vector3.UnitX, Vector3.Zero, Vector3.Up, 2, Color.Red, 1, 1, 10, 10), 1);
            // The ray's velocity leans sideways by the sine of the 0.1 s elapsed, scaled by speed
            // 2.
            near(2 * new Vector3((float)Math.Sin(0.1), 1, 0), slot(ray, 0).velocity);

            var vortex = emit(engine, new cVortexEmitterInstance(at, Vector3.Zero, Vector3.Up, Vector3.Right, 1, 1, MathHelper.PiOver2, 1, Color.Red, 1, 1, 10, 10), 2);
            // Each tick turns the vortex's firing direction by π/2 around Up, so the second
            // particle's velocity is the first one's rotated once.
            Vector3 turned = Vector3.Transform(slot(vortex, 0).velocity, Matrix.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2));
            near(turned, slot(vortex, 1).velocity);

            // The explosion fires all 8 particles when it is added, before any tick. Each sits at
            // radius 1.
            var explosion = emit(engine, new cExplosionEmitterInstance(at, 1, 3, Color.Orange, 1, 0.5f, 8), 0);
            Assert.Equal(8, explosion.AliveParticles);
            for (int i = 0; i < 8; i++)
                Assert.Equal(1, (slot(explosion, i).position - at).Length(), 3);

            // The sphere cuts the cube's right face on a ring of radius sqrt(0.5² - 0.2²) around (0.5, 0, 0).
            var halo = emit(engine, new cCubeSphereIntersectionHaloEmitterInstance(Vector3.Zero, new Vector3(0.3f, 0, 0), 1, 0.5f), 3);
            for (int i = 0; i < 3; i++)
            {
                Vector3 onRing = slot(halo, i).position - new Vector3(0.5f, 0, 0);
                Assert.Equal(0, onRing.X, 3);
                Assert.Equal(Math.Sqrt(0.25 - 0.04), onRing.Length(), 3);
            }
            // Particles from different ticks land at different points on the ring.
            Assert.True(Vector3.Distance(slot(halo, 1).position, slot(halo, 2).position) > 0.05f);
        });
    }

    [Fact]
    public void EmittersWrapTheirRingDieAndAreRecycled()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            cParticlesEngine engine = engineWithDefinition(gm, game.GraphicsDevice);
            // With a ring of 10, ten ticks fill it and bring the creation index back to 0.
            var moving = emit(engine, new cEmitterInstance(at, new Vector3(1, 0, 0), Vector3.Up, 2, Color.Red, 1, 1, 10, 10), 10);
            Assert.Equal(10, moving.AliveParticles);
            Assert.Equal(0, moving.CreationIndex);
            for (int i = 0; i < 3; i++)
                engine.update(tick);
            Assert.Equal(10, moving.AliveParticles);
            Assert.Equal(3, moving.CreationIndex);
            Assert.Equal(3, moving.LockIndex);
            near(at + new Vector3(1.3f, 0, 0), moving.Position);
            near(at + new Vector3(1.3f, 0, 0), slot(moving, 2).position);

            // A fire of 4 moves the creation index from 3 to 7.
            moving.fireParticles(4);
            Assert.Equal(7, moving.CreationIndex);
            moving.killEmitter();
            Assert.False(moving.Active);
            // A killed emitter fires nothing more. It stays alive through nine ticks, until its
            // last particles die, and is off after two more ticks.
            for (int i = 0; i < 9; i++)
                engine.update(tick);
            Assert.Equal(7, moving.CreationIndex);
            Assert.True(moving.Alive);
            engine.update(tick);
            engine.update(tick);
            Assert.False(moving.Alive);
            // The engine's private definition list holds one emitter list per depth. The next
            // update removes the dead emitter from the list at depth 0.
            var definition = (System.Collections.Generic.List<cEmitterDefinition>)typeof(cParticlesEngine).GetField("emitterDefinitions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(engine);
            engine.update(tick);
            Assert.DoesNotContain(moving, definition[0].Emitters[0]);

            // A burst larger than the ring goes round it and keeps the newest particles.
            var burst = emit(engine, new cEmitterInstance(at, Vector3.Zero, Vector3.Up, 2, Color.Red, 1, 1, 10, 10), 0);
            // A burst of 25 into a ring of 10 wraps round and keeps 10 particles, with the
            // creation index at 25 % 10 = 5.
            burst.fireParticles(25);
            Assert.Equal(10, burst.AliveParticles);
            Assert.Equal(5, burst.CreationIndex);

            // Nothing is fired before the emitter is alive, nor while it is hidden.
            var unborn = new cEmitterInstance(at, Vector3.Zero, Vector3.Up, 2, Color.Red, 1, 1, 10, 10);
            // An emitter never added to the engine is not alive, so its update fires nothing.
            unborn.update(tick);
            Assert.Equal(0, unborn.AliveParticles);
            var hidden = emit(engine, new cEmitterInstance(at, Vector3.Zero, Vector3.Up, 2, Color.Red, 1, 1, 10, 10), 0);
            // A hidden emitter fires nothing. Once shown again, one tick fires one particle.
            hidden.Hidden = true;
            engine.update(tick);
            Assert.Equal(0, hidden.AliveParticles);
            hidden.Hidden = false;
            engine.update(tick);
            Assert.Equal(1, hidden.AliveParticles);

            var reserved = new cExplosionEmitterInstance(at, 1, 3, Color.Orange, 1, 0.5f, 8);
            // A reserved emitter is listed in ReservedInstances and is not alive, so the list at
            // depth 1 stays empty after an update.
            Assert.Same(reserved, engine.addReservedEmitterInstance("spark", reserved, 0, 1));
            Assert.Contains(reserved, engine.ReservedInstances);
            Assert.False(reserved.Alive);
            engine.update(tick);
            Assert.Empty(definition[0].Emitters[1]);

            // recycle makes the emitter alive again at a new place and in a new colour. Added at
            // depth 1, it fires its 8 particles around (5, 5, 5) in blue, and six ticks later it
            // is dead.
            reserved.recycle(new Vector3(5, 5, 5), Color.Blue);
            Assert.True(reserved.Alive && reserved.Recycled);
            Assert.Same(reserved, engine.addEmitterInstance("spark", reserved, 1));
            Assert.Contains(reserved, definition[0].Emitters[1]);
            Assert.Equal(1, (slot(reserved, 0).position - new Vector3(5, 5, 5)).Length(), 3);
            Assert.Equal(Color.Blue, slot(reserved, 7).color);
            for (int i = 0; i < 6; i++)
                engine.update(tick);
            Assert.False(reserved.Alive);
        });
    }

    [Fact]
    public void DeadParticlesLeaveTheRing()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            cParticlesEngine engine = engineWithDefinition(gm, game.GraphicsDevice);
            // Fifty ticks into a ring of 100 leave only 5 or 6 particles alive, so expired
            // particles leave the ring.
            var emitter = emit(engine, new cEmitterInstance(at, Vector3.Zero, Vector3.Up, 2, Color.Red, 1, 0.5f, 100, 10), 50);
            Assert.InRange(emitter.AliveParticles, 5, 6);
            // The live count is the distance from the lock index forward to the creation index,
            // taken round the ring. For example, lock 45 and creation 50 give (50 − 45 + 100) %
            // 100 = 5.
            Assert.Equal(emitter.AliveParticles, (emitter.CreationIndex - emitter.LockIndex + 100) % 100);
            // Once killed, the emitter has no live particles left after six ticks.
            emitter.killEmitter();
            for (int i = 0; i < 6; i++)
                engine.update(tick);
            Assert.Equal(0, emitter.AliveParticles);
        });
    }

    [Fact]
    public void ParticlesDrawAtTheirDepthLevel()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var g = gm.graphicProcessor;
            cParticlesEngine engine = engineWithDefinition(gm, game.GraphicsDevice);
            // The camera sits at z 4, so the left emitter shows near x 106 and the right one near
            // x 214 on row 120.
            g.cameraModifyPosition(new Vector3(0, 0, 4), false);
            var left = new cEmitterInstance(new Vector3(-1.5f, 0, 0), Vector3.Zero, Vector3.Zero, 0, Color.Red, 1, 5, 10, 10);
            // The right emitter's ring holds 4, so six updates wrap it and move its lock index
            // past 0.
            var right = new cEmitterInstance(new Vector3(1.5f, 0, 0), Vector3.Zero, Vector3.Zero, 0, Color.Lime, 1, 5, 4, 10);
            engine.addEmitterInstance("spark", left, 0);
            engine.addEmitterInstance("spark", right, 2);
            for (int i = 0; i < 6; i++)
                cGraphicFXHelper.update(tick);
            Assert.True(right.LockIndex > 0);

            // Each draw starts from the base render target cleared to black, with default depth
            // and opaque blending. Only the given depth is drawn, then the pixels are read back.
            Func<int, Color[]> drawn = depth =>
            {
                g.setBaseRenderTarget();
                g.graphicsDevice.Clear(Color.Black);
                g.graphicsDevice.DepthStencilState = DepthStencilState.Default;
                g.graphicsDevice.BlendState = BlendState.Opaque;
                engine.draw(depth);
                return GameThread.Pixels(g.graphicsDevice);
            };
            // Depth 0 shows only the red emitter, and depth 1 shows nothing. Depth 7 shows the
            // lime emitter added at depth 2 but not the red one.
            Color[] near0 = drawn(0);
            Assert.True(near0[120 * 320 + 106].R > 100);
            Assert.Equal(Color.Black, near0[120 * 320 + 214]);
            Assert.All(drawn(1), c => Assert.Equal(Color.Black, c));
            Color[] last = drawn(7);
            Assert.True(last[120 * 320 + 214].G > 100);
            Assert.Equal(Color.Black, last[120 * 320 + 106]);
            // The engine's draw leaves the blend state as it found it.
            Assert.Same(BlendState.Opaque, g.graphicsDevice.BlendState);

            right.Hidden = true;
            // Once the right emitter is hidden, depth 2 draws nothing.
            Assert.All(drawn(2), c => Assert.Equal(Color.Black, c));

            // Each pass of a two-pass technique draws every live particle, those that wrapped
            // round the ring too: slots 2 and 3 hold the third and fourth, 0 and 1 the newest.
            engine.setEffect(game.Content.Load<Effect>("Effects/TwoPassParticles"));
            // The row emitter's ring holds 4 particles of R 60, and each of its particles moves
            // 0.9 to the right of the one before.
            var row = new cEmitterInstance(Vector3.Zero, Vector3.Zero, Vector3.Zero, 0, new Color(60, 0, 0), 1, 100, 4, 10);
            engine.addEmitterInstance("spark", row, 0);
            left.Hidden = true;
            for (int i = 0; i < 6; i++)
            {
                row.Position = new Vector3(-2.25f + 0.9f * i, 0, 0);
                engine.update(tick);
            }
            // Six particles through a ring of 4 leave the lock index at 2. The four live ones sit
            // at x −0.45, 0.45, 1.35 and 2.25, on screen at 151, 183, 215 and 247. R 120 is twice
            // 60, one draw of each particle per pass.
            Assert.Equal(2, row.LockIndex);
            Color[] twice = drawn(0);
            Assert.All(new[] { 151, 183, 215, 247 }, x => Assert.Equal(120, twice[120 * 320 + x].R));
        });
    }
}
