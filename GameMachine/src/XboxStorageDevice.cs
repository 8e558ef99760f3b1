/*
 * Tracks one storage-device selection through the XNA asynchronous selector, with all state static
 * and shared by every caller. startOpenDevice begins the selector and marks a selection pending.
 * updateDeviceOpening is polled until the selector completes, then stores the chosen device.
 * queryIfAvailable and askIfDeviceFull read that device, and disconnectDevice clears both device
 * and selector result.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

namespace GameMachine
{
    public static class XboxStorageDevice
    {
        static StorageDevice device = null;
        /// <summary>
        /// Handle of the latest selector call; HasCompletedSelection reads it with no null check,
        /// so it holds a value only after a successful startOpenDevice.
        /// </summary>
        static IAsyncResult result;

        static bool beginFailed = false;
        /// <summary>
        /// True from a successful begin until updateDeviceOpening has called EndShowSelector, so
        /// each selection is ended once.
        /// </summary>
        static bool processOpened = false;

        public static StorageDevice Device
        {
            get { return device; }
        }
        public static bool HasCompletedSelection
        {
            get { return result.IsCompleted; }
        }
        public static bool HasFailedBegin
        {
            get { return beginFailed; }
        }
        /// <summary>
        /// Marks a selection in progress before the call; a failure puts back the state of the
        /// earlier selection, which is still pending. Only one pending selector result is kept.
        /// </summary>
        public static bool startOpenDevice(PlayerIndex playerIndex)
        {
            bool earlierSelectionOpened = processOpened;
            processOpened = true;
            try
            {
                result = StorageDevice.BeginShowSelector(playerIndex, null, null);
                beginFailed = false;
                return true;
            }
            catch (Exception)
            {
                beginFailed = true;
                processOpened = earlierSelectionOpened;
                return false;
            }
        }
        /// <summary>
        /// Once the selector completes while a selection is marked, EndShowSelector yields the
        /// device and the mark is cleared, so later calls do nothing until a new begin.
        /// </summary>
        public static void updateDeviceOpening()
        {
            if (result != null)
            if (result.IsCompleted && processOpened)
            {
                device = StorageDevice.EndShowSelector(result);
                processOpened = false;
            }
        }
        public static bool queryIfAvailable()
        {
            if (device!=null)
            if (device.IsConnected)
            {
                return  true;
            }
            return false;
        }

        /// <summary>
        /// With no device selected this reports false; e.g. requiredSpace 500 against FreeSpace 400
        /// gives true, 400 gives false.
        /// </summary>
        public static bool askIfDeviceFull(long requiredSpace)
        {
            if (device != null)
            if (requiredSpace > device.FreeSpace)
            {
                return true;
            }
            return false;
        }

        public static void disconnectDevice()
        {
            device = null;
            result = null;
        }
    }
}
