/*
 * Tests how the game machine's logic processor steps game phases, switches between them, looks
 * them up by name, deletes them, suspends and restores them, and shuts down. Each test runs inside
 * GameThread.RunWithMachine and installs a RecordingROM, whose phases keep a list of the calls
 * they receive. The assertions read those lists and each phase's Enabled, Visible and initialized
 * flags. A phase switch takes several calls: activateGamePhase prepares it, checkPhaseSwitch
 * carries it out, and hideEndingPhase hides the old phase.
 */
using System;
using System.Reflection;
using GameMachine;
using Microsoft.Xna.Framework;
using Xunit;

/// <summary>
/// xUnit never runs tests of the same collection in parallel, so the classes marked "Game" take
/// turns with the machine.
/// </summary>
[Collection("Game")]
public class PhaseTests
{
    /// <summary>
    /// One frame of a 60 Hz loop: zero total time and 1/60 s elapsed.
    /// </summary>
    static readonly GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

    [Fact]
    public void LogicProcessorRunsPhasesAndSwitchesBetweenThem()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var rom = new RecordingROM(gm, game);
            gm.installGameROM(rom);
            var logic = gm.logicProcessor;
            rom[2].Visible = true;
            logic.update(frame);
            logic.draw(frame);
            // Only the active phase gets init, update and draw; rom[2] is inactive but visible, so
            // it is only drawn.
            Assert.Equal(new[] { "init", "update", "draw" }, rom[1].calls);
            Assert.Equal(new[] { "draw" }, rom[2].calls);
            Assert.Empty(rom[0].calls);
            rom[2].Visible = false;
            rom[2].calls.Clear();

            // Activation initialises the target phase at once but leaves it hidden and the current
            // phase shown; the switch itself waits for checkPhaseSwitch, which ends with "leave"
            // on the old phase and "setup" on the new one.
            logic.activateGamePhase(rom[1], 2, true);
            Assert.Equal(new[] { "init" }, rom[2].calls);
            Assert.False(rom[2].Visible);
            Assert.True(rom[1].Visible);
            logic.checkPhaseSwitch();
            Assert.Equal("leave", rom[1].calls[rom[1].calls.Count - 1]);
            Assert.Equal(new[] { "init", "setup" }, rom[2].calls);
            Assert.True(rom[2].Enabled);

            // hideEndingPhase hides the ending phase only once the new one is visible, so the
            // first call leaves rom[1] shown.
            logic.hideEndingPhase();
            Assert.True(rom[1].Visible);
            rom[2].Visible = true;
            logic.hideEndingPhase();
            Assert.False(rom[1].Visible);
            Assert.True(rom[1].initialized);
            // The switch check after the hide unloads the ended phase, which clears its
            // initialized flag.
            logic.checkPhaseSwitch();
            Assert.Equal("unload", rom[1].calls[rom[1].calls.Count - 1]);
            Assert.False(rom[1].initialized);

            // The name lookup maps "INTRO" to rom[0]; a name that matches no phase makes
            // activation return false.
            Assert.True(logic.activateGamePhase(rom[2], "INTRO", false));
            Assert.True(rom[2].Enabled);
            logic.checkPhaseSwitch();
            Assert.True(rom[0].Enabled);
            Assert.False(logic.activateGamePhase(rom[0], "credits", false));
        });
    }

    [Fact]
    public void PhasesAreFoundDeletedSuspendedAndCleanedUpOnExit()
    {
        GameThread.RunWithMachine((game, gm) =>
        {
            var rom = new RecordingROM(gm, game);
            gm.installGameROM(rom);
            var logic = gm.logicProcessor;
            // Lookup by name returns the phase object itself, or null for an unknown name.
            Assert.Same(rom[2], logic.getGamePhase("play"));
            Assert.Null(logic.getGamePhase("credits"));

            var play = rom[2];
            // Deleting "TITLE" removes one of the three phases and moves "play" down to index 1;
            // an unknown name is ignored.
            logic.deleteGamePhase("TITLE");
            logic.deleteGamePhase("credits");
            Assert.Equal(2, rom.gamePhases.Count);
            Assert.Same(play, rom.gamePhases[1]);

            play.Enabled = play.Visible = true;
            // Suspending clears Enabled and Visible on every phase; restoreBackedUpState puts back
            // the flags saved at that point, so only "play" comes back on.
            logic.suspendAllGamePhases();
            Assert.All(rom.gamePhases, p => Assert.False(p.Enabled || p.Visible));
            logic.restoreBackedUpState();
            Assert.Same(play, rom.gamePhases[1]);
            Assert.True(play.Enabled && play.Visible);
            Assert.False(rom.gamePhases[0].Enabled || rom.gamePhases[0].Visible);

            // exitGame only asks MonoGame's Game to exit, so the test reads the private
            // _shouldExit flag. It then resets it so the game shared by the collection keeps
            // running.
            var shouldExit = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
            logic.exitGame();
            Assert.True((bool)shouldExit.GetValue(game));
            shouldExit.SetValue(game, false);
            Assert.All(rom.gamePhases, p => Assert.Contains("cleanup", ((RecordingPhase)p).calls));
            // A second exit does not repeat cleanup: phase 0 still holds exactly one "cleanup".
            logic.exitGame();
            Assert.Single(((RecordingPhase)rom.gamePhases[0]).calls, "cleanup");
        });
    }
}
