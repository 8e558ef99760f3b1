using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;

namespace GameMachine
{
    /// <summary>
    /// Owns the engines, sound banks and sound slots; every play method indexes banks by position,
    /// so banks must be linked before any sound or music is played.
    /// </summary>
    public class cAudioProcessor
    {
        #region Declaractions
        /// <summary>
        /// Groups an audio engine with the wave and sound banks linked to it, in link order.
        /// </summary>
        private class cLinkedEngine
        {       
            public AudioEngine audioEngine;
            public List<WaveBank> waveBanks;
            public List<SoundBank> soundBanks;

            public cLinkedEngine( AudioEngine engine )
            {
                audioEngine = engine;
                waveBanks = new List<WaveBank>();
                soundBanks = new List<SoundBank>();
            }

            public void linkWaveBank( WaveBank bank )
            {
                waveBanks.Add( bank );
            }

            public void linkSoundBank( SoundBank bank )
            {
                soundBanks.Add( bank );
            }
        }


        /// <summary>
        /// One reusable sound slot. A slot is free for reuse only when alive is false and blocked
        /// is false.
        /// </summary>
        private class cRegisteredSound
        {
            public Cue cue;
            public bool alive;
            public bool loop;
            public bool is3DSound;
            public bool blocked;
            public AudioEmitter emitter;

            /// <summary>
            /// Forward is stored as given; the one-shot and tracked callers pass Vector3.Zero.
            /// </summary>
            public cRegisteredSound( Cue cue, bool alive, bool loop, bool is3DSound, bool blocked, Vector3 position, Vector3 forward )
            {
                this.cue = cue;
                this.alive = alive;
                this.loop = loop;
                this.is3DSound = is3DSound;
                this.blocked = blocked;
                emitter = new AudioEmitter();
                emitter.Position = position;
                emitter.Forward = forward;
                emitter.Up = Vector3.Up;
                emitter.Velocity = Vector3.Zero;
            }
        }

        
        /// <summary>
        /// Element in the track list of music to play out at the beginning of the game
        /// </summary>
        private class cTracklistElement
        {
            /// <summary>
            /// Index into the processor's flat soundBanks list, not into a per-engine list.
            /// </summary>
            public int soundBank;
            /// <summary>
            /// The title of the track to get from the sound bank
            /// </summary>
            public string title;
            /// <summary>
            /// The length of the track in seconds, so the system knows when to fade out to the next track
            /// </summary>
            public int length;

            public cTracklistElement( int soundBank, string title, int length )
            {
                this.soundBank = soundBank;
                this.title = title;
                this.length = length;
            }
        }


        /// <summary>
        /// Volume units per second on a 0 to 100 scale, so a full fade takes 100 / 75, about 1.33
        /// seconds.
        /// </summary>
        private const float FADING_SPEED = 75;  //speed used to fade in and out to the next piece of music, and to combat music
        private const int MAX_ACTIVE_SOUNDS = 50;  //should generally be below 100 for quality sound
        private List<cLinkedEngine> audioEngines;  //a list of all the audio engines and sound banks
        private int activeEngine;  //the engine used by the system to play our sounds
        /// <summary>
        /// Every sound bank from every engine in link order; the registered, monster and music
        /// methods index this list.
        /// </summary>
        private List<SoundBank> soundBanks;


        /// <summary>
        /// Slot numbers handed out by the tracked methods are list index plus one, so zero can mean
        /// no slot yet.
        /// </summary>
        private List<cRegisteredSound> registeredSounds = new List<cRegisteredSound>();
        /// <summary>
        /// Indexed directly by slotIndex with no offset, unlike the registered and monster lists.
        /// </summary>
        private List<cRegisteredSound> playerSounds = new List<cRegisteredSound>();
        private List<cRegisteredSound> monsterSounds = new List<cRegisteredSound>();


        public AudioListener audioListener
        {
            get { return _audioListener; }
        }
        private AudioListener _audioListener = new AudioListener();
        /// <summary>
        /// listens from center of map for sounds
        /// </summary>
        private AudioListener centeredListener = new AudioListener();

        private AudioEmitter generalEmitter = new AudioEmitter();


        private Cue _activeMusic;
        public Cue ActiveMusic
        {
            get { return _activeMusic; }
            set { _activeMusic = value; }
        }

        private Cue _fadingMusic;


        private List<cTracklistElement> trackList = new List<cTracklistElement>();
        private int currentTrack;
        private int nextTrack;


        private Cue _combatMusic;
        public Cue CombatMusic
        {
            get { return _combatMusic; }
            set { _combatMusic = value; }
        }

        public bool inCombat;
        public bool fading;
        /// <summary>
        /// Drops toward 0 while in combat; combat music plays at 100 minus this value, so the two
        /// always add up to 100.
        /// </summary>
        private float volumeGameMusic = 100;  //the volume of the game's music, used for fading or lowering volume
        /// <summary>
        /// Rises from 0 to 100 during a fade; the outgoing track plays at 100 minus this value.
        /// </summary>
        private float volumeFadeMusic = 100;  //volume of the track currently fading in
        /// <summary>
        /// Starts true, so the track list only advances after playTrackList has been called.
        /// </summary>
        private bool trackListStop = true;  //whether or not we are playing out a track list
        private float currentTrackTime;  //the time currently in the track that has been playing


        private int activeSounds;

        public float worldScale = 1;
        #endregion

        #region Setup/configuration methods
        public cAudioProcessor()
        {
            audioEngines = new List<cLinkedEngine>();
            soundBanks = new List<SoundBank>();
        }

        /// <summary>
        /// Links an audio engine to the processor
        /// </summary>
        public void linkEngine( AudioEngine engine )
        {
            // The newest engine becomes the active one; a later link replaces an earlier one as
            // the active engine.
            activeEngine = audioEngines.Count;
            audioEngines.Add( new cLinkedEngine( engine ) );
        } 

        public void linkWaveBank( int engineIndex, WaveBank bank )
        {
            audioEngines[engineIndex].linkWaveBank( bank );
        }

        /// <summary>
        /// Also adds the bank to the flat list, so flat indices follow the order of linkSoundBank
        /// calls across all engines.
        /// </summary>
        public void linkSoundBank( int engineIndex, SoundBank bank )
        {
            audioEngines[engineIndex].linkSoundBank( bank );
            soundBanks.Add( bank );
        }

        /// <summary>
        /// Always sets the variable on the first engine, even when another engine is active.
        /// </summary>
        public void setMusicVolume( float volume )
        {
            audioEngines[0].audioEngine.SetGlobalVariable( "MasterMusicVolume", volume );
        }

        public void setSoundVolume( float volume )
        {
            audioEngines[0].audioEngine.SetGlobalVariable( "MasterSoundFXVolume", volume );
        }

        // Set up the cue for playback, with 3D adjustment.
        private void apply3D(Cue cue, AudioEmitter emitter)
        {
            // Center listener on middle of level.
            centeredListener.Forward = _audioListener.Forward;
            centeredListener.Up = _audioListener.Up;
            centeredListener.Velocity = _audioListener.Velocity;
            centeredListener.Position = Vector3.Zero;

            // Move emitter relative to the listener.
            generalEmitter.Position = emitter.Position;
            generalEmitter.Position -= _audioListener.Position;

            // Apply the 3D audio settings.
            cue.Apply3D(centeredListener, generalEmitter);
        }
        #endregion

        #region One Shot play methods
        /// <summary>
        /// Fire and forget: the cue is not registered, so it cannot be stopped or tracked later.
        /// </summary>
        public void playSoundOneShot( int soundBankIndex, string cueID )
        {
            // Indexes the active engine's own bank list, not the flat soundBanks list used
            // elsewhere.
            audioEngines[activeEngine].soundBanks[soundBankIndex].PlayCue( cueID );
        }

        public void playSoundOneShot( int soundBankIndex, string cueID, Vector3 emitterPosition )
        {
            Cue cue = audioEngines[activeEngine].soundBanks[soundBankIndex].GetCue( cueID );

            generalEmitter.Position = emitterPosition;
            cue.Apply3D( _audioListener, generalEmitter );
            cue.Play();
        }

        /// <summary>
        /// Plays a sound, but registers it into the manager, so it can be properly adjusted when required
        /// </summary>
        public void playSound( int soundBankIndex, string cueID, Vector3 emitterPosition )
        {
            bool noAliveReg = false;

            // Reuses the first free, unblocked slot; a new slot is appended only when none is
            // free.
            for (int i = 0; i < registeredSounds.Count && !noAliveReg; i++)
                if (registeredSounds[i] != null
                    && !registeredSounds[i].alive
                    && !registeredSounds[i].blocked)
                {
                    Cue cue = soundBanks[soundBankIndex].GetCue(cueID);
                    cRegisteredSound sound = registeredSounds[i];

                    sound.cue = cue;
                    sound.alive = true;
                    sound.emitter.Position = emitterPosition;
                    sound.emitter.Forward = Vector3.Zero;
                    apply3D(cue, sound.emitter);
                    cue.Play();

                    noAliveReg = true;
                }

            // Untracked plays do not change activeSounds, unlike the tracked methods.
            if( !noAliveReg )
            {
                Cue cue = soundBanks[soundBankIndex].GetCue( cueID );
                registeredSounds.Add( new cRegisteredSound( cue, true, false, true, false, emitterPosition, Vector3.Zero ) );
                apply3D( cue, registeredSounds[registeredSounds.Count - 1].emitter );
                cue.Play(); 
            }
        }

        /// <summary>
        /// Plays a sound, registers it into the manager, give it a tracking index, can block other sounds from replacing this one, 
        /// and uses a non-monster emitter.
        /// </summary>
        public void playTrackedSound( int soundBankIndex, string cueID, ref int slotIndex, bool block, Vector3 emitterPosition )
        {
            bool noAliveReg = false;

            // A slotIndex of 0 asks for a new slot; the assigned slot, one-based, is written back
            // through the ref.
            if (slotIndex == 0)
            {
                for (int i = 0; i < registeredSounds.Count && !noAliveReg; i++)
                    if (registeredSounds[i] != null
                        && !registeredSounds[i].alive
                        && !registeredSounds[i].blocked)
                    {
                        Cue cue = soundBanks[soundBankIndex].GetCue(cueID);
                        cRegisteredSound sound = registeredSounds[i];

                        sound.cue = cue;
                        sound.alive = true;
                        sound.is3DSound = true;
                        sound.emitter.Position = emitterPosition;
                        apply3D(cue, sound.emitter);

                        if (block)
                            sound.blocked = true;

                        noAliveReg = true;

                        slotIndex = i + 1;
                        cue.Play();
                        activeSounds++;
                    }

                if (!noAliveReg)
                {
                    Cue cue = soundBanks[soundBankIndex].GetCue(cueID);
                    registeredSounds.Add(new cRegisteredSound(cue, true, false, true, block, emitterPosition, Vector3.Zero));
                    apply3D(cue, registeredSounds[registeredSounds.Count - 1].emitter);
                    cue.Play();
                    activeSounds++;

                    slotIndex = registeredSounds.Count;
                }
            }
            else
            {
                // With a slot already given, the sound restarts in that slot at emitterPosition.
                cRegisteredSound sound = registeredSounds[slotIndex - 1];
                if (sound != null
                    && !sound.blocked)
                {
                    Cue cue = soundBanks[soundBankIndex].GetCue(cueID);

                    sound.cue = cue;
                    sound.alive = true;
                    // In this branch block replaces the flag outright, so passing false unblocks
                    // the slot.
                    sound.blocked = block;
                    sound.emitter.Position = emitterPosition;
                    apply3D(cue, sound.emitter);
                    cue.Play();

                    activeSounds++;
                }
            }
        }
        #endregion

        #region Created slot sound play methods
        /// <summary>
        /// Plays a sound, registers it into the manager, gives it a tracking index and can block other sounds from playing with this one.
        /// Uses a non-monster emitter.
        /// </summary>
        public void playTrackedSound( int soundBankIndex, string cueID, ref byte slotIndex, bool block, Vector3 emitterPosition )
        {
            bool noAliveReg = false;

            if (slotIndex == 0)
            {
                // Slots above 255 cannot be stored in a byte, so the search and growth stop at 255
                // entries.
                for (int i = 0; i < registeredSounds.Count && !noAliveReg && i < 255; i++)
                    if (registeredSounds[i] != null
                        && !registeredSounds[i].alive
                        && !registeredSounds[i].blocked)
                    {
                        Cue cue = soundBanks[soundBankIndex].GetCue(cueID);
                        cRegisteredSound sound = registeredSounds[i];

                        sound.cue = cue;
                        sound.alive = true;
                        sound.is3DSound = true;
                        sound.emitter.Position = emitterPosition;
                        apply3D(cue, sound.emitter);

                        if (block)
                            sound.blocked = true;

                        noAliveReg = true;

                        slotIndex = (byte)(i + 1);
                        cue.Play();
                        activeSounds++;
                    }

                // When the list is full and no slot is free, nothing plays and slotIndex stays 0.
                if (!noAliveReg && registeredSounds.Count < 255)
                {
                    Cue cue = soundBanks[soundBankIndex].GetCue(cueID);
                    registeredSounds.Add(new cRegisteredSound(cue, true, false, true, block, emitterPosition, Vector3.Zero));
                    apply3D(cue, registeredSounds[registeredSounds.Count - 1].emitter);
                    cue.Play();
                    activeSounds++;

                    slotIndex = (byte)registeredSounds.Count;
                }
            }
            else
            {
                cRegisteredSound sound = registeredSounds[slotIndex - 1];
                if (sound != null
                    && !sound.blocked)
                {
                    Cue cue = soundBanks[soundBankIndex].GetCue(cueID);

                    sound.cue = cue;
                    sound.alive = true;
                    sound.blocked = block;
                    sound.emitter.Position = emitterPosition;
                    apply3D(cue, sound.emitter);
                    cue.Play();

                    activeSounds++;
                }
            }
        }



        public void playPlayerSound( int soundBankIndex, string cueID, int slotIndex, bool block, bool loop )
        {
            //fill up the list using empty slots first
            while( slotIndex >= playerSounds.Count )
                playerSounds.Add( new cRegisteredSound( null, true, false, false, false, Vector3.Zero, Vector3.Up ) );

            cRegisteredSound sound = playerSounds[slotIndex];
            if( sound != null
                && !sound.blocked )
            {
                Cue cue = audioEngines[activeEngine].soundBanks[soundBankIndex].GetCue( cueID );

                sound.cue = cue;
                sound.loop = loop;
                sound.alive = true;
                
                cue.Play();
                activeSounds++;

                // The block is set after the cue starts; later calls on this slot are ignored
                // until releasePlayerSoundBlock.
                if( block )
                    sound.blocked = true;
            }
        }

        /// <summary>
        /// Releases the player sound block on a certain index
        /// </summary>
        public void releasePlayerSoundBlock( int slotIndex, bool stopPlayingSound )
        {
            // Out-of-range slots are ignored. Player slots are zero-based, so 0 is a valid slot
            // here.
            if( slotIndex < playerSounds.Count )
            {
                playerSounds[slotIndex].blocked = false;

                if( stopPlayingSound
                    && playerSounds[slotIndex].cue != null )
                {
                    playerSounds[slotIndex].cue.Stop( AudioStopOptions.Immediate );
                    playerSounds[slotIndex].alive = false;
                    activeSounds--;
                    // The counter is clamped so that repeated releases never drive it below zero.
                    if( activeSounds < 0 )
                        activeSounds = 0;
                }
            }
        }

        public void playMonsterSound( int soundBankIndex, string cueID, ref int slotIndex, bool block, Vector3 emitterPosition, Vector3 forward )
        {
            bool noAliveReg = false;

            if (slotIndex == 0)
            {
                for (int i = 0; i < monsterSounds.Count && !noAliveReg; i++)
                    if (monsterSounds[i] != null
                        && !monsterSounds[i].alive
                        && !monsterSounds[i].blocked)
                    {
                        Cue cue = soundBanks[soundBankIndex].GetCue(cueID);
                        cRegisteredSound sound = monsterSounds[i];

                        sound.cue = cue;
                        sound.alive = true;
                        sound.is3DSound = true;
                        sound.emitter.Position = emitterPosition;
                        sound.emitter.Forward = forward;
                        apply3D(cue, sound.emitter);

                        if (block)
                            sound.blocked = true;

                        noAliveReg = true;

                        slotIndex = i + 1;
                        cue.Play();
                        activeSounds++;
                    }

                if (!noAliveReg)
                {
                    Cue cue = soundBanks[soundBankIndex].GetCue(cueID);
                    monsterSounds.Add(new cRegisteredSound(cue, true, false, true, block, emitterPosition, forward));
                    apply3D(cue, monsterSounds[monsterSounds.Count - 1].emitter);
                    cue.Play();
                    activeSounds++;

                    slotIndex = monsterSounds.Count;
                }
            }
            else
                if(!monsterSounds[slotIndex - 1].blocked)
                {
                    Cue cue = soundBanks[soundBankIndex].GetCue( cueID );
                    monsterSounds[slotIndex - 1].cue = cue;
                    monsterSounds[slotIndex - 1].alive = true;
                    monsterSounds[slotIndex - 1].blocked = block;
                    monsterSounds[slotIndex - 1].emitter.Position = emitterPosition;
                    apply3D( cue, monsterSounds[slotIndex - 1].emitter );
                    cue.Play();
                    activeSounds++;
                }
        }

        public void playMonsterSound( int soundBankIndex, string cueID, Vector3 emitterPosition, Vector3 forward )
        {
            bool noAliveReg = false;

            for (int i = 0; i < monsterSounds.Count && !noAliveReg; i++)
                if (monsterSounds[i] != null
                    && !monsterSounds[i].alive
                    && !monsterSounds[i].blocked)
                {
                    Cue cue = soundBanks[soundBankIndex].GetCue(cueID);
                    cRegisteredSound sound = monsterSounds[i];

                    sound.cue = cue;
                    sound.alive = true;
                    sound.is3DSound = true;
                    sound.emitter.Position = emitterPosition;
                    sound.emitter.Forward = forward;
                    apply3D(cue, sound.emitter);

                    // Untracked monster sounds never block, so the slot can be reused once the cue
                    // stops.
                    sound.blocked = false;
                    noAliveReg = true;

                    cue.Play();
                }

            if (!noAliveReg)
            {
                Cue cue = soundBanks[soundBankIndex].GetCue(cueID);
                monsterSounds.Add(new cRegisteredSound(cue, true, false, true, false, emitterPosition, forward));
                apply3D(cue, monsterSounds[monsterSounds.Count - 1].emitter);
                cue.Play();
            }
        }

        public void releaseMonsterSoundBlock( int slotIndex, bool stopPlayingSound )
        {
            // Monster slots are one-based, so 0 means no slot and is ignored.
            if( slotIndex <= monsterSounds.Count && slotIndex > 0 )
            {
                monsterSounds[slotIndex - 1].blocked = false;
                if( stopPlayingSound )
                {
                    monsterSounds[slotIndex - 1].cue.Stop( AudioStopOptions.Immediate );
                    monsterSounds[slotIndex - 1].alive = false;
                    activeSounds--;
                    if( activeSounds < 0 )
                        activeSounds = 0;
                }
            }
        }
        #endregion

        #region Music play methods
        /// <summary>
        /// plays a music single cue by title, and stops the current playing one
        /// </summary>
        /// <param name="musicBankIndex">a sound bank index, music is a sound bank too</param>
        /// <param name="fade">if true, then the new cue will be faded in this frame</param>
        public void playMusic( int musicBankIndex, string cueID, bool fade )
        {
            // Pumps the engine first so that the stop and new cue take effect this frame.
            updateEngine();
            // When fading, the old cue keeps playing and fadeInNewMusic moves it to _fadingMusic.
            if (_activeMusic != null && _activeMusic.IsPlaying && !fade)
            {
                _activeMusic.Stop(AudioStopOptions.Immediate);
            }
            if( !fade )
            {
                _activeMusic = soundBanks[musicBankIndex].GetCue( cueID );
                _activeMusic.Play();
            }
            else
                fadeInNewMusic( soundBanks[musicBankIndex].GetCue( cueID ) );
        }

        /// <summary>
        /// plays a music single cue by title, and stops the current playing one, also changes the manual volume
        /// </summary>
        /// <param name="musicBankIndex">a sound bank index, music is a sound bank too</param>
        /// <param name="fade">if true, then the new cue will be faded in this frame</param>
        public void playMusic( int musicBankIndex, string cueID, bool fade, float volume )
        {
            updateEngine();
            if (_activeMusic != null && _activeMusic.IsPlaying && !fade)
            {
                _activeMusic.Stop(AudioStopOptions.Immediate);
            }
            if (!fade)
            {
                _activeMusic = soundBanks[musicBankIndex].GetCue(cueID);
                _activeMusic.Play();
                // Volume is set after Play on the new cue.
                _activeMusic.SetVariable( "ManualVolume", volume );
            }
            else
                fadeInNewMusic( soundBanks[musicBankIndex].GetCue( cueID ) );
        }

        /// <summary>
        /// Starts the cue in this frame
        /// </summary>
        public void fadeInNewMusic( Cue newMusic )
        {
            // The outgoing cue of an earlier fade that still runs is stopped before it is replaced.
            if (_fadingMusic != null)
                _fadingMusic.Stop(AudioStopOptions.Immediate);
            if (_activeMusic != null && _activeMusic.IsPlaying)
                _fadingMusic = _activeMusic;
            _activeMusic = newMusic;
            _activeMusic.Play();
            _activeMusic.SetVariable(CueParameters.ManualVolume, 0);

            volumeFadeMusic = 0;

            fading = true;
        }

        /// <summary>
        /// Sets and plays the current track in the track list, and sets the next track to play out
        /// </summary>
        public void playTrackList()
        {
            fadeInNewMusic( soundBanks[trackList[nextTrack].soundBank].GetCue( trackList[nextTrack].title ) );
            currentTrack = nextTrack;
            nextTrack++;

            // Wraps to the start, so the list repeats forever until stopMusic or stopAllMusic sets
            // trackListStop.
            if( nextTrack >= trackList.Count )
                nextTrack = 0;  //loop around to the beginning of the array
            currentTrackTime = 0;
            trackListStop = false;
        }

        /// <summary>
        /// Ends a playing track list. Nulls the cue only when it was playing; a stopped cue is kept even with dispose set.
        /// </summary>
        public void stopMusic( bool dispose )
        {
            trackListStop = true;
            if (_activeMusic != null && _activeMusic.IsPlaying)
            {
                _activeMusic.Stop(AudioStopOptions.Immediate);
                if (dispose)
                    _activeMusic = null;
            }    
        }

        public void addMusicToTrackList( int musicBankIndex, string cueID, int length )
        {
            trackList.Add( new cTracklistElement( musicBankIndex, cueID, length ) );
        }

        /// <summary>
        /// Fades able to be turned on and off and with no fade time or volume manip
        /// </summary>
        public void addCombatMusic( int musicBankIndex, string cueID )
        {
            _combatMusic = soundBanks[musicBankIndex].GetCue( cueID );
            _combatMusic.Play();
            _combatMusic.SetVariable( CueParameters.ManualVolume, 0 );
        }

        #endregion

        /// <summary>
        /// Call once per frame; fades scale with elapsed time, so they are independent of frame
        /// rate.
        /// </summary>
        public void update( GameTime gameTime )
        {
            //if any registered sounds are finished, set the space open, etc
            for( int i = 0; i < registeredSounds.Count; i++ )
            {
                // Every cue in the registered and monster lists must be non-null here.
                if( !registeredSounds[i].cue.IsPlaying && registeredSounds[i].alive )
                {
                    registeredSounds[i].alive = false;
                    // Decrements once for each sound that has stopped, and is clamped at zero.
                    activeSounds--;
                    if( activeSounds < 0 )
                        activeSounds = 0;
                }
            }
            
            for( int i = 0; i < monsterSounds.Count; i++ )
            {
                if( !monsterSounds[i].cue.IsPlaying && monsterSounds[i].alive )
                {
                    monsterSounds[i].alive = false;
                    activeSounds--;
                    if( activeSounds < 0 )
                        activeSounds = 0;
                }
            }


            // Starts the next track 2 seconds before the listed length, so it fades in while the
            // current one ends. For example, a 120 s track hands over at 118 s. trackList is read
            // only while a track list plays.
            if (!trackListStop
                && currentTrackTime > trackList[currentTrack].length - 2)
                playTrackList();


            if (_activeMusic != null)
            {
                if (fading)
                {
                    if (_fadingMusic != null)
                        _fadingMusic.SetVariable(CueParameters.ManualVolume, 100 - volumeFadeMusic);
                    // Uses the lower of the fade and combat volumes so that neither ramp overrides
                    // the other.
                    _activeMusic.SetVariable(CueParameters.ManualVolume, Math.Min(volumeFadeMusic, volumeGameMusic));
                    volumeFadeMusic += FADING_SPEED * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // Once the fade is complete, the outgoing cue stops, the new one plays at the
                    // full fade volume and the fade ends.
                    if (volumeFadeMusic > 100)
                    {
                        volumeFadeMusic = 100;
                        _activeMusic.SetVariable(CueParameters.ManualVolume, Math.Min(volumeFadeMusic, volumeGameMusic));
                        if (_fadingMusic != null)
                            _fadingMusic.Stop(AudioStopOptions.Immediate);
                        fading = false;
                    }
                }
                if (inCombat)
                {
                    // Requires _combatMusic to have been set by addCombatMusic before inCombat is
                    // set.
                    if (volumeGameMusic > 0)
                    {
                        if (!_combatMusic.IsPlaying)
                            _combatMusic.Play();
                        else if (_combatMusic.IsPaused)
                            _combatMusic.Resume();
                        _combatMusic.SetVariable(CueParameters.ManualVolume, 100 - volumeGameMusic);
                        _activeMusic.SetVariable(CueParameters.ManualVolume, Math.Min(volumeFadeMusic, volumeGameMusic));
                        volumeGameMusic -= FADING_SPEED * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (volumeGameMusic < 0)
                            volumeGameMusic = 0;
                    }
                }
                else
                    if (volumeGameMusic < 100)
                    {
                        // Returning from combat raises the game music and lowers combat music by
                        // the same amount each frame.
                        if (_activeMusic.IsPaused)
                            _activeMusic.Resume();

                        _combatMusic.SetVariable(CueParameters.ManualVolume, 100 - volumeGameMusic);
                        _activeMusic.SetVariable(CueParameters.ManualVolume, Math.Min(volumeFadeMusic, volumeGameMusic));
                        volumeGameMusic += FADING_SPEED * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                    else
                        if (volumeGameMusic > 100)
                            volumeGameMusic = 100;

                // Track time only advances while active music exists.
                currentTrackTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
        }

        #region Stop/pause methods
        /// <summary>
        /// plays the victory/defeated sounds when ending games
        /// </summary>
        public void playOutcomeMusic( int musicBankIndex, string cueID )
        {
            updateEngine();
            if (_activeMusic != null)
                _activeMusic.Stop( AudioStopOptions.Immediate );
            if (_combatMusic != null)
                _combatMusic.Pause();
            _activeMusic = soundBanks[musicBankIndex].GetCue( cueID );
            _activeMusic.Play();
        }

        public void stopAllMusic()
        {
            inCombat = false;
            if (_activeMusic != null)
            {
                _activeMusic.Stop(AudioStopOptions.Immediate);
            }
            // Combat music is paused, not stopped, so update can resume it later.
            if (_combatMusic != null)
                _combatMusic.Pause();
            if (_fadingMusic != null)
                _fadingMusic.Stop(AudioStopOptions.Immediate);
            trackListStop = true;
            // The fade ends with its cue, as update ends a completed one.
            volumeFadeMusic = 100;
            fading = false;
            updateEngine();
        }

        public void stopAllSounds()
        {
            for( int i = 0; i < registeredSounds.Count; i++ )
                if( registeredSounds[i] != null
                    && registeredSounds[i].cue != null
                    && !registeredSounds[i].cue.IsStopped )
                    registeredSounds[i].cue.Stop( AudioStopOptions.Immediate );

            for( int i = 0; i < monsterSounds.Count; i++ )
                if( monsterSounds[i] != null
                    && monsterSounds[i].cue != null
                    && !monsterSounds[i].cue.IsStopped )
                    monsterSounds[i].cue.Stop( AudioStopOptions.Immediate );

            for( int i = 0; i < playerSounds.Count; i++ )
                if( playerSounds[i] != null
                    && playerSounds[i].cue != null
                    && !playerSounds[i].cue.IsStopped )
                    playerSounds[i].cue.Stop( AudioStopOptions.Immediate );

            updateEngine();
        }

        #endregion

        public void updateEngine()
        {
            audioEngines[activeEngine].audioEngine.Update();
        }

        public void updateListenerData( Vector3 listenerPosition, Vector3 listenerForward, Vector3 listenerUp, Vector3 listenerVelocity )
        {
            _audioListener.Position = listenerPosition;
            _audioListener.Forward = listenerForward;
            _audioListener.Up = listenerUp;
            _audioListener.Velocity = listenerVelocity;

            // Only monster cues get the Distance variable, as the straight-line distance from
            // emitter to listener.
            for (int i = 0; i < monsterSounds.Count; i++)
                if (monsterSounds[i].alive
                    && monsterSounds[i].is3DSound
                    && monsterSounds[i].cue.IsPlaying)
                    monsterSounds[i].cue.SetVariable( CueParameters.Distance, (monsterSounds[i].emitter.Position - listenerPosition).Length() );
        }

        /// <summary>
        /// Drops slot records without stopping cues; call stopAllSounds first to silence them.
        /// </summary>
        public void clear()
        {
            registeredSounds.Clear();
            monsterSounds.Clear();
            playerSounds.Clear();
        }

        public AudioEngine getActiveAudioEngine()
        {
            if( audioEngines.Count != 0 )
                return audioEngines[activeEngine].audioEngine;
            return null;
        }
    }
}
