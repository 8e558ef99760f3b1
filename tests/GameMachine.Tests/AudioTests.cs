/*
 * Tests the audio layer against real XACT banks. cContentProcessor registers engines and banks by
 * name, and cAudioProcessor is linked to them and plays cues. The tests read the processor's
 * private slot lists, cues and counters through reflection. Each test writes and loads fresh
 * banks. Timed behaviour is driven by update calls of half a second each, while waits for a cue to
 * finish pump updateEngine in real time.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using GameMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Xunit;

[Collection("Audio")]
public class AudioTests
{
    /// <summary>
    /// Each update(half) moves the processor's clocks on by 0.5 s, so three calls stand for 1.5 s.
    /// </summary>
    static readonly GameTime half = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5));
    /// <summary>
    /// (3, 0, 4) lies 5 from the origin, the Distance checked for monster sounds.
    /// </summary>
    static readonly Vector3 position = new Vector3(3, 0, 4);

    /// <summary>
    /// The test banks registered through the content processor and linked to an audio processor,
    /// as a game does it.
    /// </summary>
    static cAudioProcessor linked(out cContentProcessor content)
    {
        // The bank files are written before anything loads them.
        XactFiles.Write();
        content = new cContentProcessor(new ContentManager(new GameServiceContainer(), "Content"));
        content.createAudioEngine(XactFiles.Settings, "main");
        content.addWaveBankToEngine(XactFiles.Waves, "waves", "main", false);
        content.addSoundBankToEngine(XactFiles.Sounds, "sounds", "main");
        var audio = new cAudioProcessor();
        cAudioEngineArrayElement engine = content.getAudioEngineElementByID("main");
        // Every bank is linked at index 0, the bank number the tests pass to each play call.
        audio.linkEngine(engine.audioEngine);
        audio.linkWaveBank(0, engine.waveBankElements[0].waveBank);
        audio.linkSoundBank(0, engine.soundBankElements[0].soundBank);
        return audio;
    }

    static cAudioProcessor linked()
    {
        cContentProcessor content;
        return linked(out content);
    }

    static object field(object owner, string name)
    {
        // Reads public and non-public instance fields. A wrong name gets null from GetField and
        // then a NullReferenceException here.
        return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner);
    }

    static Cue cueOf(cAudioProcessor audio, string slots, int index)
    {
        return (Cue)field(((IList)field(audio, slots))[index], "cue");
    }

    static Vector3 emitterAt(cAudioProcessor audio, int index)
    {
        return ((AudioEmitter)field(((IList)field(audio, "registeredSounds"))[index], "emitter")).Position;
    }

    static int slotCount(cAudioProcessor audio, string slots)
    {
        return ((IList)field(audio, slots)).Count;
    }

    static int activeSounds(cAudioProcessor audio)
    {
        return (int)field(audio, "activeSounds");
    }

    static float volume(Cue cue)
    {
        return cue.GetVariable("ManualVolume");
    }

    /// <summary>
    /// Lets the sounds play in real time until the condition holds.
    /// </summary>
    static void waitUntil(cAudioProcessor audio, Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        // Polls every 20 ms for up to 5 s, pumping the engine so cues advance. The final assert
        // fails the test if the condition never held.
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(5))
        {
            Thread.Sleep(20);
            audio.updateEngine();
        }
        Assert.True(condition());
    }

    [Fact]
    public void RegistryAddsFindsAndRemovesEnginesAndBanks()
    {
        GameThread.RunWithMachine((game, gm) => Assert.Same(gm.audioProcessor, cSoundFXHelper.AudioProcessor));

        cContentProcessor content;
        cAudioProcessor audio = linked(out content);
        content.addWaveBankToEngine(XactFiles.Waves, "stream", "main", true);
        // Banks added to an engine that was never created are dropped, as the asserts below show.
        content.addSoundBankToEngine(XactFiles.Sounds, "other", "nowhere");
        content.addWaveBankToEngine(XactFiles.Waves, "other", "nowhere", false);
        Assert.Single(content.AudioEngines);
        Assert.Same(content.AudioEngines[0].audioEngine, content.getAudioEngineByID("main"));
        Assert.Null(content.getAudioEngineByID("nowhere"));
        Assert.Equal(new[] { "waves", "stream" }, content.AudioEngines[0].waveBankElements.ConvertAll(e => e.nameID));
        Assert.Equal("sounds", content.getSoundBankElementByID("sounds").nameID);
        Assert.Null(content.getSoundBankElementByID("other"));

        audio.setMusicVolume(40);
        audio.setSoundVolume(140);
        Assert.Equal(40, content.getAudioEngineByID("main").GetGlobalVariable("MasterMusicVolume"));
        // A sound volume of 140 reaches the engine as 100.
        Assert.Equal(100, content.getAudioEngineByID("main").GetGlobalVariable("MasterSoundFXVolume"));
        Assert.Same(content.getAudioEngineByID("main"), audio.getActiveAudioEngine());
        Assert.Null(new cAudioProcessor().getActiveAudioEngine());

        content.removeWaveBankFromEngine("stream", "main");
        content.removeSoundBankFromEngine("sounds", "main");
        // Removing from an unknown engine does nothing.
        content.removeSoundBankFromEngine("sounds", "nowhere");
        Assert.Equal(new[] { "waves" }, content.AudioEngines[0].waveBankElements.ConvertAll(e => e.nameID));
        Assert.Null(content.getSoundBankElementByID("sounds"));
        // A failed engine creation throws and leaves no entry behind.
        Assert.Throws<System.IO.FileNotFoundException>(() => content.createAudioEngine("Content/Audio/Missing.xgs", "missing"));
        Assert.Single(content.AudioEngines);
    }

    [Fact]
    public void SoundSlotsAreReusedBlockedAndReleased()
    {
        cAudioProcessor audio = linked();
        audio.playSoundOneShot(0, "beep");
        audio.playSoundOneShot(0, "beep", position);

        int first = 0, second = 0;
        audio.playTrackedSound(0, "beep", ref first, false, position);
        audio.playTrackedSound(0, "boom", ref second, true, position);
        // Tracked sounds start with a ref of 0 and get 1-based slot numbers back.
        Assert.Equal(new[] { 1, 2 }, new[] { first, second });
        Assert.Equal(2, activeSounds(audio));
        Assert.True(cueOf(audio, "registeredSounds", 0).IsPlaying);
        // Slots are freed only in update, and only once their cues have stopped. After half a
        // second both still count; once slot 2's cue has ended, the next update counts none.
        audio.update(half);
        Assert.Equal(2, activeSounds(audio));
        waitUntil(audio, () => cueOf(audio, "registeredSounds", 1).IsStopped);
        audio.update(half);
        Assert.Equal(0, activeSounds(audio));

        int third = 0;
        // Freed slot 1 is handed out again.
        audio.playTrackedSound(0, "beep", ref third, false, position);
        Assert.Equal(1, third);
        // Slot 2 was started as blocking with boom, so playing beep through it leaves boom there.
        audio.playTrackedSound(0, "beep", ref second, false, position);
        Assert.Equal("boom", cueOf(audio, "registeredSounds", 1).Name);
        byte slot = 0;
        audio.playTrackedSound(0, "boom", ref slot, false, position);
        Assert.Equal(3, slot);
        // Slot 3 was not blocking, so the new cue replaces it and takes the new position.
        audio.playTrackedSound(0, "beep", ref slot, true, Vector3.Up);
        Assert.Equal("beep", cueOf(audio, "registeredSounds", 2).Name);
        Assert.Equal(Vector3.Up, emitterAt(audio, 2));
        // Refs are 1-based while the list is 0-based, so ref 1 is list entry 0.
        audio.playTrackedSound(0, "boom", ref third, false, Vector3.Right);
        Assert.Equal(Vector3.Right, emitterAt(audio, 0));
        audio.playSound(0, "boom", position);
        Assert.Equal(4, slotCount(audio, "registeredSounds"));
        Assert.Equal(4, activeSounds(audio));

        // Player slot 1 makes the list two long. The blocking boom keeps beep out until
        // releasePlayerSoundBlock, which stops it here; a slot past the end is ignored.
        audio.playPlayerSound(0, "boom", 1, true, false);
        Assert.Equal(2, slotCount(audio, "playerSounds"));
        audio.playPlayerSound(0, "beep", 1, false, false);
        Cue player = cueOf(audio, "playerSounds", 1);
        Assert.Equal("boom", player.Name);
        audio.releasePlayerSoundBlock(1, true);
        audio.releasePlayerSoundBlock(9, true);
        Assert.True(player.IsStopped);
        audio.playPlayerSound(0, "beep", 1, false, false);
        Assert.Equal("beep", cueOf(audio, "playerSounds", 1).Name);

        int monster = 0;
        // Monster sounds follow the same slot and blocking rules and also take a listener-relative
        // position.
        audio.playMonsterSound(0, "boom", ref monster, true, position, Vector3.Forward);
        Assert.Equal(1, monster);
        audio.playMonsterSound(0, "beep", ref monster, false, position, Vector3.Forward);
        Assert.Equal("boom", cueOf(audio, "monsterSounds", 0).Name);
        audio.playMonsterSound(0, "beep", Vector3.Zero, Vector3.Forward);
        Assert.Equal(2, slotCount(audio, "monsterSounds"));
        audio.updateListenerData(Vector3.Zero, Vector3.Forward, Vector3.Up, Vector3.Zero);
        // The distance from the listener at the origin to (3, 0, 4) is 5, checked to three
        // decimals.
        Assert.Equal(5, cueOf(audio, "monsterSounds", 0).GetVariable("Distance"), 3);
        audio.releaseMonsterSoundBlock(0, true);
        Cue released = cueOf(audio, "monsterSounds", 0);
        audio.releaseMonsterSoundBlock(1, true);
        Assert.True(released.IsStopped);
        audio.playMonsterSound(0, "beep", ref monster, false, position, Vector3.Forward);
        Assert.Equal("beep", cueOf(audio, "monsterSounds", 0).Name);

        audio.stopAllSounds();
        Assert.True(cueOf(audio, "monsterSounds", 0).IsStopped);
        Assert.True(cueOf(audio, "registeredSounds", 2).IsStopped);
        // clear empties all three lists, and the update after it must still run on empty lists.
        audio.clear();
        Assert.Equal(0, slotCount(audio, "registeredSounds") + slotCount(audio, "monsterSounds") + slotCount(audio, "playerSounds"));
        audio.update(half);

        // An audio user's public state is the state it keeps.
        Type userType = typeof(cAudioProcessor).Assembly.GetType("GameMachine.cRegisteredAudioUser");
        // cRegisteredAudioUser is internal, so it is created and called through reflection.
        object user = Activator.CreateInstance(userType, audio, true);
        userType.GetMethod("set3DAudio").Invoke(user, new object[] { position, Vector3.Forward, Vector3.Up, Vector3.Zero });
        Assert.True((bool)userType.GetProperty("Registered").GetValue(user));
        Assert.True((bool)userType.GetProperty("Audio3DRegistered").GetValue(user));
        Assert.Equal(position, ((AudioEmitter)userType.GetProperty("UserEmitter").GetValue(user)).Position);
    }

    [Fact]
    public void MusicSwitchesWithAndWithoutFade()
    {
        cAudioProcessor audio = linked();
        audio.update(half);
        audio.playMusic(0, "musicA", false);
        Cue a = audio.ActiveMusic;
        Assert.True(a.IsPlaying);
        // Without a fade, the old cue stops at once and the new one starts at the given volume.
        audio.playMusic(0, "musicB", false, 40);
        Cue b = audio.ActiveMusic;
        Assert.True(a.IsStopped);
        Assert.Equal(40, volume(b));

        // With a fade, the new cue starts at 0 beside the old one. The third half-second update
        // ends the fade, with the new cue at full volume and the old one stopped.
        audio.playMusic(0, "musicA", true);
        Cue c = audio.ActiveMusic;
        Assert.True(audio.fading && b.IsPlaying && c.IsPlaying);
        Assert.Equal(0, volume(c));
        audio.update(half);
        audio.update(half);
        Assert.Equal(62.5f, volume(b));
        Assert.Equal(37.5f, volume(c));
        audio.update(half);
        Assert.False(audio.fading);
        Assert.Equal(100, volume(c));
        Assert.True(b.IsStopped);
        Assert.True(c.IsPlaying);

        // A new fade while one is running stops the cue that was still fading out.
        audio.playMusic(0, "musicB", true, 10);
        Assert.Equal(0, volume(audio.ActiveMusic));
        audio.playMusic(0, "jingle", true);
        Assert.True(c.IsStopped);
        // stopMusic(false) keeps the stopped cue as ActiveMusic, while stopMusic(true) drops it.
        audio.stopMusic(false);
        Assert.True(audio.ActiveMusic.IsStopped);
        audio.playMusic(0, "musicA", false);
        audio.stopMusic(true);
        Assert.Null(audio.ActiveMusic);

        audio.playMusic(0, "musicB", true);
        // stopAllMusic also cancels a running fade, after which update leaves the volume alone.
        audio.stopAllMusic();
        Assert.False(audio.fading);
        audio.playMusic(0, "musicA", false, 100);
        audio.update(half);
        Assert.Equal(100, volume(audio.ActiveMusic));
    }

    [Fact]
    public void TrackListMovesToTheNextTrackBeforeEachEnds()
    {
        cAudioProcessor audio = linked();
        // With a length of 3, the next track starts on the fourth half-second update, at 2 s.
        // After musicB, the list wraps round to musicA.
        audio.addMusicToTrackList(0, "musicA", 3);
        audio.addMusicToTrackList(0, "musicB", 3);
        audio.playTrackList();
        Assert.Equal("musicA", audio.ActiveMusic.Name);
        for (int i = 0; i < 3; i++)
            audio.update(half);
        Assert.Equal("musicA", audio.ActiveMusic.Name);
        audio.update(half);
        Assert.Equal("musicB", audio.ActiveMusic.Name);
        for (int i = 0; i < 4; i++)
            audio.update(half);
        Cue again = audio.ActiveMusic;
        Assert.Equal("musicA", again.Name);

        // Stopping all music stops the track list too, so eight more updates start nothing.
        audio.stopAllMusic();
        Assert.True(again.IsStopped);
        for (int i = 0; i < 8; i++)
            audio.update(half);
        Assert.Same(again, audio.ActiveMusic);

        // stopMusic likewise keeps the track list from moving on.
        audio.playTrackList();
        Cue stopped = audio.ActiveMusic;
        audio.stopMusic(false);
        for (int i = 0; i < 8; i++)
            audio.update(half);
        Assert.Same(stopped, audio.ActiveMusic);
        Assert.True(stopped.IsStopped);
    }

    [Fact]
    public void CombatMusicFadesInAndOutThenTheOutcomePlays()
    {
        cAudioProcessor audio = linked();
        audio.playOutcomeMusic(0, "beep");
        Assert.True(audio.ActiveMusic.IsPlaying);
        audio.playMusic(0, "musicA", false);
        Cue game = audio.ActiveMusic;
        // Combat music starts at once but silent, beside the game music.
        audio.addCombatMusic(0, "musicB");
        Cue combat = audio.CombatMusic;
        Assert.True(combat.IsPlaying);
        Assert.Equal(0, volume(combat));

        // In combat, the combat cue fades up and the game music down, reaching 75 and 25 after 1.5
        // s. Combat then stays at 75.
        audio.inCombat = true;
        for (int i = 0; i < 3; i++)
            audio.update(half);
        Assert.Equal(75, volume(combat));
        Assert.Equal(25, volume(game));
        audio.update(half);
        Assert.Equal(75, volume(combat));

        // Leaving combat fades them back the other way.
        audio.inCombat = false;
        audio.update(half);
        audio.update(half);
        Assert.Equal(62.5f, volume(combat));
        Assert.Equal(37.5f, volume(game));

        // Outcome music stops the game music and pauses the combat music rather than stopping it.
        audio.playOutcomeMusic(0, "jingle");
        Assert.True(game.IsStopped);
        Assert.True(combat.IsPaused);
        Cue outcome = audio.ActiveMusic;
        Assert.Equal("jingle", outcome.Name);
        waitUntil(audio, () => outcome.IsStopped);

        // stopAllMusic clears inCombat and leaves the paused combat cue paused.
        audio.inCombat = true;
        audio.stopAllMusic();
        Assert.False(audio.inCombat);
        Assert.True(combat.IsPaused);
    }
}

/// <summary>
/// DisableParallelization makes xUnit run this collection on its own, not alongside any other.
/// </summary>
[CollectionDefinition("Audio", DisableParallelization = true)]
public class AudioCollection
{
}
