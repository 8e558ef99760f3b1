/*
 * Stores the targets of scripted movement: destination positions, optional target rotations with
 * per-axis rotation speeds, movement speeds and reach-notification flags, all kept in parallel
 * arrays indexed by point. In single mode, goTo and goToAndRotate overwrite slot 0; between
 * startMultiplePoint and endMultiplePoint, each call fills the next slot. Setting locked makes all
 * three calls return without changes.
 */
using Microsoft.Xna.Framework;

namespace GameMachine
{
    /// <summary>
    /// Module for automated movement, every property that can be set in this module
    /// must be managed in the cPhysicsEngine
    /// </summary>
    public class cPhysModule_AutomateMovement
    {
        /// <summary>
        /// All the parallel arrays start with one slot, and only startMultiplePoint enlarges them.
        /// </summary>
        public Vector3[] targetPosition = new Vector3[1];
        public Vector3[] targetRotation = new Vector3[1];

        public int pointCount = 1;

        public Vector3 previousTarget;
        public int currentPoint;

        public float[] xRotSpeed = new float[1];
        public float[] yRotSpeed = new float[1];
        public float[] zRotSpeed = new float[1];

        public float[] movementSpeed = new float[1];

        public Vector3 cumulatedSpeed;

        public bool[] notifyReach = new bool[1];

        public bool positionReached;
        public bool rotationReached;
        public bool go;
        public bool needRotation;

        public bool locked;

        public void goTo(Vector3 destinationPoint, float movementSpeed)
        {
            // In single mode a repeat of the last destination is ignored; previousTarget starts at
            // zero, so a first goTo to the origin is ignored too.
            if ((destinationPoint == previousTarget && !queueingPoints) || locked)
            {
                return;
            }
            // we want a single point, with no rotation left from an earlier goToAndRotate
            if (!queueingPoints)
            {
                currentPoint = 0;
                pointCount = 1;
                needRotation = false;
            }
            
            // In queue mode needRotation keeps its earlier value, and the rotation slots at this
            // index keep whatever they held before.
            previousTarget = destinationPoint;
            targetPosition[currentPoint] = destinationPoint;
            this.movementSpeed[currentPoint] = movementSpeed;
            // Each new target restarts the accumulated speed and clears the reach flags.
            cumulatedSpeed = Vector3.Zero;
            notifyReach[currentPoint] = false;
            positionReached = false;
            go = true;
            if (queueingPoints)
            {
                // In queue mode the index advances on each call, so calls beyond the array length
                // throw; stay within the count given to startMultiplePoint.
                currentPoint++;
            }
        }

        public void goToAndRotate(Vector3 destinationPoint, float movementSpeed, Vector3 targetRotation, Vector3 rotationSpeed)
        {
            if ((destinationPoint == previousTarget && !queueingPoints) || locked)
            {
                return;
            }
            // we want a single point
            if (!queueingPoints)
            {
                currentPoint = 0;
                pointCount = 1;
            }

            previousTarget = destinationPoint;
            targetPosition[currentPoint] = destinationPoint;
            this.movementSpeed[currentPoint] = movementSpeed;
            this.targetRotation[currentPoint] = targetRotation;
            xRotSpeed[currentPoint] = rotationSpeed.X;
            yRotSpeed[currentPoint] = rotationSpeed.Y;
            zRotSpeed[currentPoint] = rotationSpeed.Z;
            cumulatedSpeed = Vector3.Zero;
            notifyReach[currentPoint] = false;
            positionReached = false;
            rotationReached = false;
            go = true;
            // needRotation is set for the whole module, not for each point.
            needRotation = true;
            if (queueingPoints)
            {
                currentPoint++;
            }
        }

        bool queueingPoints;

        /// <summary>
        /// Inform the module of the number of point to come in a row.
        /// </summary>
        /// <param name="numberOfPoints"></param>
        public void startMultiplePoint(int numberOfPoints)
        {
            if (locked)
            {
                return;
            }
            queueingPoints = true;
            pointCount = numberOfPoints;
            currentPoint = 0;
            // Arrays are replaced only when too small, which discards their contents; larger
            // arrays are kept, so pointCount rather than the array length bounds the queue.
            if (targetPosition.Length < numberOfPoints)
            {
                targetPosition = new Vector3[numberOfPoints];
                targetRotation = new Vector3[numberOfPoints];
                notifyReach = new bool[numberOfPoints];
                xRotSpeed = new float[numberOfPoints];
                yRotSpeed = new float[numberOfPoints];
                zRotSpeed = new float[numberOfPoints];
                movementSpeed = new float[numberOfPoints];
            }
        }

        /// <summary>
        /// End the multiple point mode.
        /// </summary>
        public void endMultiplePoint()
        {
            queueingPoints = false;
            // Rewinding to 0 leaves pointCount as announced, so currentPoint names the first
            // queued point again.
            currentPoint = 0;
        }
    }
}
