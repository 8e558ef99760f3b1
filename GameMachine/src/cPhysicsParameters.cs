/*
 * Holds an object's physical state and a byte mask of requested physics services, with a module
 * object created on demand for four of the service bits. Exclusive mode saves the current mask and
 * replaces it, and restoreSavedServices later puts the saved mask back. The bit constants come
 * from cPhysicsProcessor.
 */
using Microsoft.Xna.Framework;

namespace GameMachine
{
    public class cPhysicsParameters
    {
        #region services
        protected byte _requestedServices;
        public byte requestedServices { get { return _requestedServices; } }
        
        /// <summary>
        /// Mask saved by requestServiceExclusive; serviceMemoryFull marks that a saved mask is
        /// waiting to be restored.
        /// </summary>
        private byte requestedServiceMemory;
        private bool serviceMemoryFull = false;

        public bool sleeping;

        protected cPhysModule_BasicGravity _basicGravityModule;
        public cPhysModule_BasicGravity basicGravityModule { get { return _basicGravityModule; } }

        protected cPhysModule_InvertedGravity _invertedGravityModule;
        public cPhysModule_InvertedGravity invertedGravityModule { get { return _invertedGravityModule; } }

        protected cPhysModule_AutomateMovement _automateMovementModule;
        public cPhysModule_AutomateMovement automateMovementModule { get { return _automateMovementModule; } }

        public cPhysModule_InertialMovement inertialMovementModule { get; set; }

        #endregion

        public bool alive = true;

        public Vector3 position = Vector3.Zero;
        public Vector3 lastPosition = Vector3.Zero;
        public Vector3 rotation = Vector3.Zero;
        public Vector3 linearVelocity = Vector3.Zero;
        public Vector3 linearAcceleration = Vector3.Zero;

        public cPhysicsParameters(byte requestedServices)
        {
            requestService(requestedServices);
            // Saving the starting mask means a restore with no exclusive request before it returns
            // to this set.
            requestedServiceMemory = this.requestedServices;
            serviceMemoryFull = false;
        }

        public void requestService(byte serviceCode)
        {
            // Bits already set stay set, so requested services add up over calls. The gravity,
            // inertial movement, automate movement and inverted gravity bits create the modules;
            // other bits only change the mask.
            _requestedServices |= serviceCode;
            
            // Build services
            if ((requestedServices & cPhysicsProcessor.SC_BasicGravityCalculation) == cPhysicsProcessor.SC_BasicGravityCalculation && _basicGravityModule == null)
            {
                _basicGravityModule = new cPhysModule_BasicGravity();
            }

            if ((requestedServices & cPhysicsProcessor.SC_inertialMovement) == cPhysicsProcessor.SC_inertialMovement && inertialMovementModule == null)
            {
                inertialMovementModule = new cPhysModule_InertialMovement();
            }

            if ((requestedServices & cPhysicsProcessor.SC_automateMovement) == cPhysicsProcessor.SC_automateMovement
                && _automateMovementModule == null)
            {
                _automateMovementModule = new cPhysModule_AutomateMovement();
            }

            if ((requestedServices & cPhysicsProcessor.SC_InvertedGravityCalculation) == cPhysicsProcessor.SC_InvertedGravityCalculation 
                && _invertedGravityModule == null)
            {
                _invertedGravityModule = new cPhysModule_InvertedGravity();
            }
            
        }

        /// <summary>
        /// Sets bits like requestService but creates no module, so a bit can be set while its
        /// module is still null.
        /// </summary>
        public void requestServiceUnsafe(byte serviceCode)
        {
            _requestedServices |= serviceCode;
        }

        /// <summary>
        /// Only the first exclusive request after a restore saves the mask, so nested calls keep
        /// the earliest one. Example: with mask 0101, an exclusive request for 0010 saves 0101 and
        /// leaves 0010; a later exclusive request for 1000 still keeps 0101, and a restore sets
        /// 0101 again.
        /// </summary>
        public void requestServiceExclusive(byte serviceCode)
        {
            // save old setup.
            if (!serviceMemoryFull)
            {
                requestedServiceMemory = _requestedServices;
                serviceMemoryFull = true;
            }
            // 255 clears all eight bits before only the requested ones are set.
            unRequestService(255);
            requestService(serviceCode);
        }

        /// <summary>
        /// Sets exactly the saved bits back; bits set since then are cleared.
        /// </summary>
        public void restoreSavedServices()
        {
            unRequestService(255);
            requestService(requestedServiceMemory);
            // Clearing the flag lets the next exclusive request save again; the saved mask itself
            // stays, so a second restore sets it once more.
            serviceMemoryFull = false;
        }

        public void unRequestService(byte serviceCode)
        {
            // Only the given bits are cleared; module references stay as they are, so requesting a
            // bit again reuses its existing module and that module's state.
            _requestedServices &= (byte)(~serviceCode);

            if ((serviceCode & cPhysicsProcessor.SC_BasicGravityCalculation) == cPhysicsProcessor.SC_BasicGravityCalculation && _basicGravityModule == null)
            {
                _basicGravityModule = null;
            }

            if ((serviceCode & cPhysicsProcessor.SC_inertialMovement) == cPhysicsProcessor.SC_inertialMovement && inertialMovementModule == null)
            {
                inertialMovementModule = null;
            }

            if ((serviceCode & cPhysicsProcessor.SC_automateMovement) == cPhysicsProcessor.SC_automateMovement
                && _automateMovementModule == null)
            {
                _automateMovementModule = null;
            }

            if ((serviceCode & cPhysicsProcessor.SC_InvertedGravityCalculation) == cPhysicsProcessor.SC_InvertedGravityCalculation
                && _invertedGravityModule == null)
            {
                _invertedGravityModule = null;
            }
        }

        // For inter-class use.
        public void unRequestServiceFast(byte serviceCode)
        {
            // Same mask change as unRequestService, without any of its module checks.
            _requestedServices &= (byte)(~serviceCode);
        }

        public override string ToString()
        {
            // Three lines, for position, rotation and velocity, each given as X, Y, Z.
            return "Position: " + position.X + ", " + position.Y + ", " + position.Z + "\n" +
                "Rotation: " + rotation.X + ", " + rotation.Y + ", " + rotation.Z + "\n" +
                "Velocity: " + linearVelocity.X + ", " + linearVelocity.Y + ", " + linearVelocity.Z;
        }
    }
}
