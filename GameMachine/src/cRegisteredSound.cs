using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace GameMachine
{
    /// <summary>
    /// Pairs a cue with the channel ID that callers use to find it.
    /// </summary>
    class cRegisteredSound
    {        
        public Cue cue; // Cue for the registered sound.
        public int channelID; //Sound Effect ID, for the user and game machine reference.
        public bool locked;


        public cRegisteredSound(Cue newCue, int channelID)
        {
            cue = newCue;
            this.channelID = channelID;
            // New registrations start locked.
            locked = true;
        }

        public void setLock(bool cueLock)
        {
            locked = cueLock;
        }        
    }
}
