using GameMachine;

namespace GameMachine
{
    /// <summary>
    /// Can be retrieved from anywhere to allow every object to call managed sound FXs.
    /// </summary>
    public static class cSoundFXHelper
    {
        #region VARIABLES DECLARATION
        /// <summary>
        /// Static, so all code shares one processor; it stays null until setAudioProcessor has been
        /// called.
        /// </summary>
        private static cAudioProcessor _audioProcessor;
        #endregion
        #region PROPERTIES
        public static cAudioProcessor AudioProcessor
        {
            get { return _audioProcessor; }
        }
        #endregion
        public static void setAudioProcessor(cAudioProcessor audioProcessor)
        {
            // A later call replaces the shared processor for every caller.
            _audioProcessor = audioProcessor;
        }
    }
}
