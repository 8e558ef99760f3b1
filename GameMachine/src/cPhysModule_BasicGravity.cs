using Microsoft.Xna.Framework;

namespace GameMachine
{
    /// <summary>
    /// Module for gravity, the parameters will tell whether or not the object should be in free-fall and other stuff like that.
    /// </summary>
    public class cPhysModule_BasicGravity
    {
        public bool groundContact;
        public float zeroPoint;
        /// <summary>
        /// The speed when ground contact was made.
        /// </summary>
        public float impactSpeed; // speed at impact

        override public string ToString()
        {
            return
                "Ground Contact: " + groundContact + "\n" +
                "Zero Point: " + zeroPoint;
        }
    }
}
