using System;
using System.IO;
using MediaDevices;
using Xunit;

namespace mtp_test.Tests
{
    /// <summary>
    /// GetSpaceJSON and ReconnectDevice are called in this process, so the tests here share its environment
    /// and Program's logger, and run one at a time.
    /// </summary>
    public sealed class SpaceTests : IDisposable
    {
        private readonly Devices devices = new Devices();

        public SpaceTests()
        {
            Environment.SetEnvironmentVariable("MEDIADEVICES_ROOT", devices.Folder);
            // The log fields are pointed into the temporary home folder so that calls made in this
            // process do not log elsewhere.
            Program.logFilePath = devices.Log;
            Program.logger = new FileLogger(devices.Log);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MEDIADEVICES_ROOT", null);
            devices.Dispose();
        }

        /// <summary>
        /// The length of the path text that Devices.Add wrote into the file, e.g. "quest/Internal
        /// shared storage/a.json" is 36 bytes.
        /// </summary>
        private long Size(string entry) => new FileInfo(devices.OnDevice("quest", entry)).Length;

        [Fact]
        public void TotalSpaceIsTheCapacity()
        {
            devices.Add("quest", "Manufacturer=Oculus\nCapacity=5000", Devices.Shared + "/a.json");
            // totalspace prints the Capacity from device.txt unchanged.
            Assert.Equal("5000\n", devices.Run("totalspace"));
        }

        [Fact]
        public void FreeSpaceCountsTheAppFolderAsFree()
        {
            string outside = Devices.Shared + "/outside.bin";
            devices.Add("quest", "Manufacturer=Oculus\nCapacity=5000", outside, Devices.App + "/save.json", Devices.App + "/logs/run.txt");
            Assert.Equal($"{5000 - Size(outside)}\n", devices.Run("freespace"));
        }

        [Fact]
        public void GetSpaceJsonGivesTheFreeAndTotalBytes()
        {
            string file = Devices.Shared + "/a.json";
            devices.Add("quest", "Manufacturer=Oculus\nCapacity=5000", file);
            // Both numbers are JSON strings; with a.json at 36 bytes, available is "4964".
            Assert.Equal($"{{\"available\":\"{5000 - Size(file)}\",\"total\":\"5000\"}}", Program.GetSpaceJSON(Program.ReconnectDevice()));
        }

        [Fact]
        public void ReconnectDeviceConnectsTheFirstMatchingDevice()
        {
            // With no device folders, no device is connected and null is returned.
            Assert.Null(Program.ReconnectDevice());
            devices.Add("a-printer", "Manufacturer=HP", Devices.Shared + "/").Add("b-quest", "Manufacturer=Oculus", Devices.Shared + "/");
            MediaDevice device = Program.ReconnectDevice();
            // a-printer sorts first but does not match, so b-quest is chosen and returned already
            // connected.
            Assert.Equal("b-quest", device.DeviceId);
            Assert.True(device.IsConnected);
        }
    }
}
