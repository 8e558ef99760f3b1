/*
 * Round-trips a save file through the storage device and content processor, writing to a temporary
 * folder instead of the user's data folder. XDG_DATA_HOME is pointed at a fresh folder, so
 * containers are created under it in GameMachine/<name>. The test covers the required order: open
 * the device, finish the selection, then ask for a container. The finally block resets the static
 * device state and the environment variable so later tests start clean.
 */
using System;
using System.IO;
using GameMachine;
using Microsoft.Xna.Framework;
using Xunit;

public class SavingTests
{
    [Fact]
    public void SelectedDeviceRoundTripsAFileAndRefusesOverwrite()
    {
        // A new GUID per run keeps each run's files apart from earlier ones.
        string dataHome = Path.Combine(Path.GetTempPath(), "gm-saving-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        try
        {
            // Before a device has been opened, asking for a container returns null.
            Assert.Null(cContentProcessor.getStorageContainer("save"));
            Assert.True(XboxStorageDevice.startOpenDevice(PlayerIndex.One));
            Assert.True(XboxStorageDevice.HasCompletedSelection);
            XboxStorageDevice.updateDeviceOpening();
            Assert.True(XboxStorageDevice.queryIfAvailable());
            // One byte fits on the device; long.MaxValue bytes do not.
            Assert.False(XboxStorageDevice.askIfDeviceFull(1));
            Assert.True(XboxStorageDevice.askIfDeviceFull(long.MaxValue));

            var container = cContentProcessor.getStorageContainer("save");
            Assert.True(Directory.Exists(Path.Combine(dataHome, "GameMachine", "save")));
            Assert.Null(cContentProcessor.openFile_Read("slot.dat", container));
            using (var writer = new StreamWriter(cContentProcessor.openFile_Write("slot.dat", container, false)))
                writer.Write("level 3");
            // With overwrite false, an existing file is refused with null; with overwrite true,
            // its content is replaced, as the "level 4" read back shows.
            Assert.Null(cContentProcessor.openFile_Write("slot.dat", container, false));
            using (var writer = new StreamWriter(cContentProcessor.openFile_Write("slot.dat", container, true)))
                writer.Write("level 4");
            using (var reader = new StreamReader(cContentProcessor.openFile_Read("slot.dat", container)))
                Assert.Equal("level 4", reader.ReadToEnd());

            XboxStorageDevice.disconnectDevice();
            Assert.False(XboxStorageDevice.queryIfAvailable());
        }
        finally
        {
            // Disconnects again in case an assertion failed before the first disconnect, since the
            // device state is static.
            XboxStorageDevice.disconnectDevice();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            if (Directory.Exists(dataHome))
                Directory.Delete(dataHome, true);
        }
    }
}
