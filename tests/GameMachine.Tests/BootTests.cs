/*
 * Checks that a newly built machine has its default font and effects loaded, and that installing a
 * ROM boots it. When flashed, RecordingROM fills the phase list with three RecordingPhase objects.
 * Each phase logs the engine's calls on it into its own list, so the test can read which phase was
 * enabled and which calls it received, in order.
 */
using System.Collections.Generic;
using GameMachine;
using Microsoft.Xna.Framework;
using Xunit;

/// <summary>
/// A phase that records what the engine calls on it.
/// </summary>
public class RecordingPhase : cGamePhase
{
    /// <summary>
    /// Names of the overridden calls, in the order the engine made them. The boot assertion
    /// compares this list exactly, so any extra call fails it.
    /// </summary>
    public readonly List<string> calls = new List<string>();

    public RecordingPhase(cGameMachine gm, string name, int guid) : base(gm, name, guid) { }

    /// <summary>
    /// Lets the test read the inherited alreadyInitialized flag, which oneTimeInitialize below
    /// sets.
    /// </summary>
    public bool initialized { get { return alreadyInitialized; } }

    public override void leave() { calls.Add("leave"); }
    public override void oneTimeInitialize() { calls.Add("init"); alreadyInitialized = true; }
    public override void setup() { calls.Add("setup"); }
    public override void Update(GameTime gameTime) { calls.Add("update"); }
    public override void Draw(GameTime gameTime) { calls.Add("draw"); }
    /// <summary>
    /// Records the call, then still runs the base UnloadContent so whatever the base class releases
    /// is released.
    /// </summary>
    public override void UnloadContent() { calls.Add("unload"); base.UnloadContent(); }
    public override void finalCleanUp() { calls.Add("cleanup"); }
}

public class RecordingROM : cGameROM
{
    public RecordingROM(cGameMachine gm, Game game) : base(gm, game) { }

    public override void flashROM()
    {
        // Guids 1 to 3 sit at indexes 0 to 2, and the boot test expects index 1, "Title", to be
        // booted.
        _gamePhases.Add(new RecordingPhase(gm, "Intro", 1));
        _gamePhases.Add(new RecordingPhase(gm, "Title", 2));
        _gamePhases.Add(new RecordingPhase(gm, "Play", 3));
    }

    /// <summary>
    /// Casts back to RecordingPhase so tests can reach each phase's call log.
    /// </summary>
    public RecordingPhase this[int i] { get { return (RecordingPhase)gamePhases[i]; } }
}

[Collection("Game")]
public class BootTests
{
    [Fact]
    public void MachineLoadsItsContentAndBootsTheROM()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            Assert.NotNull(gm.contentProcessor.getFontById("default_Font"));
            // The current font is the very object registered under "default_Font", not a separate
            // load.
            Assert.Same(gm.contentProcessor.getFontById("default_Font"), gm.graphicProcessor.currentFont);
            Assert.Equal(2, gm.graphicProcessor.bloomMergeEffect.Techniques.Count);
            Assert.Equal(2, gm.graphicProcessor.postProcessEffect.Techniques[1].Passes.Count);
            Assert.NotNull(gm.graphicProcessor.pp_eff_par_MaskImage);
            foreach (var effect in new[] { gm.graphicProcessor.normalDepthRenderEffect, gm.graphicProcessor.bloomExtractEffect,
                                           gm.graphicProcessor.bloomHBlurEffect, gm.graphicProcessor.bloomVBlurEffect })
                Assert.NotEmpty(effect.Techniques);

            var rom = new RecordingROM(gm, game);
            // After install, only phase 1 is enabled and visible and has received exactly one
            // call, init (no setup yet). Phase 0 has received none, and phases 0 and 2 stay
            // disabled and hidden.
            gm.installGameROM(rom);
            Assert.Equal(1, rom.bootIndex);
            Assert.True(rom[1].Enabled && rom[1].Visible);
            Assert.False(rom[0].Enabled || rom[0].Visible || rom[2].Enabled || rom[2].Visible);
            Assert.Equal(new[] { "init" }, rom[1].calls);
            Assert.Empty(rom[0].calls);
        });
    }
}
