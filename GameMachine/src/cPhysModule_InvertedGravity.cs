/*
 * Holds the roof-contact state and a zero point for inverted gravity.
 */
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public class cPhysModule_InvertedGravity
    {
        public bool roofContact;
        public float zeroPoint;
    }
}
