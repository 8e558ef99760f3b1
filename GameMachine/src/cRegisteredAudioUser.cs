using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace GameMachine
{
    /// <summary>
    /// Tracks whether an object may play sounds, which cues it can use, and its 3D emitter.
    /// </summary>
    class cRegisteredAudioUser
    {
        private object _userReference; // Used for knowing which of the objects using the engine has requested the sound.

        private List<cRegisteredSound> _registeredCues; // List of cues/channels   

        private Dictionary<string, int> _cuesRegister; // All the cues available to the user.

        private bool _registered; // Wether the user is allowed to play sounds.
        private bool _audio3DRegistered; // Wether the user is using 3D position sound

        private AudioEmitter _userEmitter; // AudioEmitter for 3D sound position

        /// <summary>
        /// These public properties read and write the private fields.
        /// </summary>
        public object UserReference { get { return _userReference; } set { _userReference = value; } }

        public List<cRegisteredSound> RegisteredCues { get { return _registeredCues; } set { _registeredCues = value; } }

        public Dictionary<string, int> CuesRegister { get { return _cuesRegister; } set { _cuesRegister = value; } }

        public bool Registered { get { return _registered; } set { _registered = value; } }

        public bool Audio3DRegistered { get { return _audio3DRegistered; } set { _audio3DRegistered = value; } }

        public AudioEmitter UserEmitter { get { return _userEmitter; } set { _userEmitter = value; } }

        public cRegisteredAudioUser(object userReference, bool register)
        {
            _userReference = userReference;
            _registeredCues = new List<cRegisteredSound>();
            _registered = register;
            _audio3DRegistered = false;
            // An emitter always exists, but it is only used as 3D once set3DAudio has been called.
            _userEmitter = new AudioEmitter();
        }

        /// <summary>
        /// Registers the audio user for 3D sound positioning
        /// </summary>
        public void set3DAudio(Vector3 emitterPosition, Vector3 emitterForward, Vector3 emitterUp, Vector3 emitterVelocity)
        {
            // Calling this again updates the emitter's position and orientation; nothing here
            // turns 3D off again.
            _audio3DRegistered = true;
            _userEmitter.Position = emitterPosition;
            _userEmitter.Forward = emitterForward;
            _userEmitter.Up = emitterUp;
            _userEmitter.Velocity = emitterVelocity;
        }

        /// <summary>
        /// Sets the register lock for the object
        /// </summary>
        public void setRegistration(bool status)
        {
            // Setting false stops the user from playing sounds without discarding its cues.
            _registered = status;
        }
    }
}
