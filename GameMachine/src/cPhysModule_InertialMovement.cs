using Microsoft.Xna.Framework;

namespace GameMachine
{
    /// <summary>
    /// Acceleration and deceleration strength are the two settings; the vectors hold the current
    /// motion.
    /// </summary>
    public class cPhysModule_InertialMovement
    {
        public Vector3 acceleration;
        public Vector3 currentSpeed;

        public float accelerationStrength;
        public float decelerationStrength;

        // for the sake of consistency just call the default constructor and
        // set a'r'den.
        public cPhysModule_InertialMovement() { }

        public cPhysModule_InertialMovement(float accelerationStrength, float decelerationStrength)
        {
            this.accelerationStrength = accelerationStrength;
            this.decelerationStrength = decelerationStrength;
        }
    }
}
