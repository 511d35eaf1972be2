using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace mtp_test.Tests
{
    /// <summary>
    /// Each test has two valid devices, the second made by oppo, which only the bulk commands take, between them a
    /// tablet that refuses to connect, and a printer.
    /// </summary>
    public class BulkTests
    {
        /// <summary>
        /// The entries go to the tablet and the printer too, so that a command reaching them would
        /// leave a visible trace.
        /// </summary>
        private static Devices FourDevices(params string[] entries) => new Devices()
            .Add("a-quest", "Manufacturer=Oculus", entries)
            .Add("a-tablet", null, entries)
            .Add("b-phone", "Manufacturer=OPPO", entries)
            .Add("c-printer", "Manufacturer=HP", entries);

        /// <summary>
        /// Counts whole lines that match exactly; Run has already stripped \r, so splitting on \n
        /// is enough, e.g. "File: x\nFile: x\n" gives 2.
        /// </summary>
        private static int Count(string output, string line) => output.Split('\n').Count(l => l == line);

        [Fact]
        public void BulkCheckFolderReportsAndCreatesTheAppFolderOnEachValidDevice()
        {
            using Devices devices = FourDevices(Devices.Shared + "/");
            using JsonDocument json = JsonDocument.Parse(devices.Run("bulkcheckfolder"));
            Assert.Equal(new[] { "a-quest", "b-phone" }, json.RootElement.EnumerateArray().Select(d => d.GetProperty("DeviceId").GetString()));
            Assert.All(json.RootElement.EnumerateArray(), d => Assert.True(d.GetProperty("DirectoryExists").GetBoolean()));
            // b-phone was given only the bare storage, so this folder exists only because the
            // command created it.
            Assert.True(Directory.Exists(devices.OnDevice("b-phone", Devices.App)));
            Assert.False(Directory.Exists(devices.OnDevice("c-printer", Devices.App)));
        }

        [Fact]
        public void BulkListJsonListsEachValidDevice()
        {
            using Devices devices = FourDevices(Devices.Shared + "/top.json", Devices.App + "/files/save.json");
            string output = devices.Run("bulklistjson");
            // The printer holds the same top.json, so a third matching line would mean it had been
            // listed.
            Assert.Equal(2, Count(output, @"File: \Internal shared storage\top.json"));
            Assert.Equal(2, Count(output, "File: " + Devices.AppPath + @"\files\save.json"));
        }

        [Fact]
        public void BulkExtractCopiesFromEachValidDevice()
        {
            using Devices devices = FourDevices(Devices.App + "/save.json");
            string dest = Path.Combine(devices.Root, "out", "save.json");
            string output = devices.Run("bulkextract", Devices.AppPath + @"\save.json", dest);
            // Both valid devices copy to the same destination, so the same line is printed twice.
            Assert.Equal(2, Count(output, "COPIED: " + Devices.AppPath + @"\save.json TO " + dest));
            // Each device writes over the one before it, so the last valid device's file is left.
            Assert.Equal("b-phone/" + Devices.App + "/save.json", File.ReadAllText(dest));
        }

        [Fact]
        public void BulkDeleteFileDeletesOnEachValidDevice()
        {
            using Devices devices = FourDevices(Devices.App + "/save.json");
            Assert.Equal(2, Count(devices.Run("bulkdeletefile", Devices.AppPath + @"\save.json"), "Deleted successfully"));
            Assert.False(File.Exists(devices.OnDevice("a-quest", Devices.App + "/save.json")));
            Assert.False(File.Exists(devices.OnDevice("b-phone", Devices.App + "/save.json")));
            Assert.True(File.Exists(devices.OnDevice("c-printer", Devices.App + "/save.json")));
        }
    }
}
