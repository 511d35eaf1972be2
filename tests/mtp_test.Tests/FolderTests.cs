/*
 * Checks the commands that find or create the com.CysaVia.Explorer app folder, list files under it
 * or under each storage, and clear the log. Each test chooses which storage folders exist, to show
 * which storage the program takes and which folders a listing reaches.
 */
using System.IO;
using Xunit;

namespace mtp_test.Tests
{
    public class FolderTests
    {
        [Fact]
        public void ClearLogEmptiesTheLog()
        {
            using Devices devices = Devices.Quest(Devices.Shared + "/");
            // root is run only so that something is logged; Run points HOME at the temporary home
            // folder, so the log lands in its Desktop/mylog.txt.
            devices.Run("root");
            Assert.NotEmpty(File.ReadAllText(devices.Log));
            devices.Run("clearlog");
            // ReadAllText would throw on a missing file, so this also shows that clearlog empties
            // the log rather than deleting it.
            Assert.Empty(File.ReadAllText(devices.Log));
        }

        [Fact]
        public void CheckFolderCreatesTheMissingAppFolder()
        {
            using Devices devices = Devices.Quest("Internal storage/");
            // Only "Internal storage" exists here, so the app folder has to be created on it.
            Assert.Equal("True\n", devices.Run("checkfolder"));
            Assert.True(Directory.Exists(devices.OnDevice("quest", "Internal storage/Android/data/com.CysaVia.Explorer")));
        }

        [Fact]
        public void RootAndCheckFolderTakeTheSharedStorageWhenBothAreThere()
        {
            using Devices devices = Devices.Quest("Internal storage/", Devices.Shared + "/");
            Assert.Equal(Devices.AppPath + "\n", devices.Run("root"));
            devices.Run("checkfolder");
            Assert.True(Directory.Exists(devices.OnDevice("quest", Devices.App)));
            // With both storages present, checkfolder creates nothing on "Internal storage".
            Assert.False(Directory.Exists(devices.OnDevice("quest", "Internal storage/Android")));
        }

        [Fact]
        public void ListFilesRecursesThroughTheAppFolder()
        {
            using Devices devices = Devices.Quest(Devices.Shared + "/outside.json", Devices.App + "/save.json", Devices.App + "/logs/run.txt");
            string output = devices.Run("listfiles");
            Assert.Contains("Directory: " + Devices.AppPath + "\n", output);
            Assert.Contains("File: " + Devices.AppPath + @"\save.json", output);
            Assert.Contains("Directory: " + Devices.AppPath + @"\logs", output);
            Assert.Contains("File: " + Devices.AppPath + @"\logs\run.txt", output);
            // The listing starts at the app folder, so a file elsewhere on the same storage must
            // not appear.
            Assert.DoesNotContain("outside.json", output);
        }

        [Fact]
        public void ListFilesRootListsEachStorage()
        {
            using Devices devices = Devices.Quest("Internal storage/a/one.txt", Devices.Shared + "/two.txt");
            // Files on both storages are expected, so listfilesroot walks every storage, not only
            // the first.
            string output = devices.Run("listfilesroot");
            Assert.Contains(@"Directory: \Internal storage\a", output);
            Assert.Contains(@"File: \Internal storage\a\one.txt", output);
            Assert.Contains(@"File: \Internal shared storage\two.txt", output);
        }

        [Fact]
        public void ListJsonScansTheRootAndThePackageFolders()
        {
            // This package folder differs in case from com.CysaVia.Explorer and adds .beta, yet it
            // is scanned, while com.other.app is not.
            string package = Devices.Shared + "/Android/data/com.cysavia.explorer.beta";
            using Devices devices = Devices.Quest(Devices.Shared + "/top.json", Devices.Shared + "/top.txt",
                package + "/package.json", package + "/files/saved.json", package + "/files/deep/deep.json",
                Devices.Shared + "/Android/data/com.other.app/other.json");
            string output = devices.Run("listjson");
            Assert.Contains(@"File: \Internal shared storage\top.json", output);
            Assert.Contains(@"File: \Internal shared storage\Android\data\com.cysavia.explorer.beta\package.json", output);
            Assert.Contains(@"File: \Internal shared storage\Android\data\com.cysavia.explorer.beta\files\saved.json", output);
            Assert.DoesNotContain("top.txt", output);
            // The files folder is read but deep.json, one level further down, is not, so the scan
            // does not recurse below files.
            Assert.DoesNotContain("deep.json", output);
            Assert.DoesNotContain("other.json", output);
        }
    }
}
