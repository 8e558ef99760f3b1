/*
 * Declares an audio controller type whose only state is a private integer field and whose
 * constructor does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace GameMachine.Audio
{
    class cAudioController
    {
        int userID;

        public cAudioController()
        {
        }
    }
}
