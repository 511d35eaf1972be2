/*
 * Runs single-device commands against a device named quest, built by Devices.Quest, and checks
 * both what mtp_test prints and what is left in the device folder. Run asserts exit code 0 on
 * every call, so a failure shows only in the printed text. Each file that Devices.Add writes holds
 * its own path, which lets a test tell which device a copied file came from.
 */
using System.IO;
using Xunit;

namespace mtp_test.Tests
{
    public class FileTests
    {
        [Fact]
        public void ExtractCopiesADeviceFileOrReportsTheFailure()
        {
            using Devices devices = Devices.Quest(Devices.App + "/save.json");
            string dest = Path.Combine(devices.Root, "out", "save.json");
            // The content check on the next line proves the bytes came from the device, since the
            // file holds the path that Devices.Add wrote into it.
            Assert.StartsWith("COPIED: ", devices.Run("extract", Devices.AppPath + @"\save.json", dest));
            Assert.Equal("quest/" + Devices.App + "/save.json", File.ReadAllText(dest));
            Assert.Contains("FAILED: ", devices.Run("extract", Devices.AppPath + @"\missing.json", dest));
        }

        [Fact]
        public void CopyFileReplacesTheDeviceFile()
        {
            using Devices devices = Devices.Quest(Devices.App + "/save.json");
            // The source is the relative name save.json, which resolves against Root because Run
            // starts the process with Root as its working directory.
            File.WriteAllText(Path.Combine(devices.Root, "save.json"), "new save");
            Assert.Equal("Completed\n", devices.Run("copyfile", "save.json", Devices.AppPath + @"\save.json"));
            Assert.Equal("new save", File.ReadAllText(devices.OnDevice("quest", Devices.App + "/save.json")));
            // A missing source leaves the device file as it was.
            Assert.StartsWith("Failed to copy file from: ", devices.Run("copyfile", "missing.json", Devices.AppPath + @"\save.json"));
            Assert.Equal("new save", File.ReadAllText(devices.OnDevice("quest", Devices.App + "/save.json")));
        }

        [Fact]
        public void CheckFindsAFileGivenInAnotherCaseSlashAndStorageName()
        {
            using Devices devices = Devices.Quest(Devices.App + "/Save.json");
            Assert.Equal("True\n", devices.Run("check", "/INTERNAL STORAGE/Android/Data/com.cysavia.explorer/SAVE.JSON"));
            Assert.Equal("False\n", devices.Run("check", Devices.AppPath + @"\missing.json"));
        }

        [Fact]
        public void DirCreatesAFolderGivenInAnotherCaseSlashAndStorageName()
        {
            using Devices devices = Devices.Quest(Devices.App + "/");
            // The saves folder does not exist yet, so True here means it was created, not merely
            // found.
            Assert.Equal("True\n", devices.Run("dir", "/internal storage/ANDROID/data/com.cysavia.explorer/saves"));
            Assert.True(Directory.Exists(devices.OnDevice("quest", Devices.App + "/saves")));
        }

        [Fact]
        public void CreateDirectoryMakesEveryLevelOnTheStorageThatIsThere()
        {
            using Devices devices = Devices.Quest(Devices.Shared + "/");
            devices.Run("createdirectory", @"\Internal Storage\Android\data\New\Deep");
            Assert.True(Directory.Exists(devices.OnDevice("quest", Devices.Shared + "/Android/data/New/Deep")));
        }

        [Fact]
        public void DeleteFileDeletesOnlyThatFile()
        {
            using Devices devices = Devices.Quest(Devices.App + "/a.json", Devices.App + "/b.json");
            devices.Run("deletefile", Devices.AppPath + @"\a.json");
            Assert.False(File.Exists(devices.OnDevice("quest", Devices.App + "/a.json")));
            Assert.True(File.Exists(devices.OnDevice("quest", Devices.App + "/b.json")));
        }

        [Fact]
        public void DeleteDirectoryDeletesAnEmptyFolderAndRefusesOneWithContents()
        {
            using Devices devices = Devices.Quest(Devices.App + "/empty/", Devices.App + "/full/save.json");
            devices.Run("deletedirectory", Devices.AppPath + @"\empty");
            Assert.False(Directory.Exists(devices.OnDevice("quest", Devices.App + "/empty")));
            Assert.Contains("Could not delete directory at path: ", devices.Run("deletedirectory", Devices.AppPath + @"\full"));
            Assert.True(File.Exists(devices.OnDevice("quest", Devices.App + "/full/save.json")));
        }

        [Fact]
        public void DeleteInDirectoryDeletesTheFilesAndLeavesTheSubfolders()
        {
            using Devices devices = Devices.Quest(Devices.App + "/a.json", Devices.App + "/b.json", Devices.App + "/sub/c.json");
            // Only the files directly in the app folder go; sub/c.json surviving shows that the
            // deletion does not go down into subfolders.
            devices.Run("deleteindirectory", Devices.AppPath);
            Assert.False(File.Exists(devices.OnDevice("quest", Devices.App + "/a.json")));
            Assert.False(File.Exists(devices.OnDevice("quest", Devices.App + "/b.json")));
            Assert.True(File.Exists(devices.OnDevice("quest", Devices.App + "/sub/c.json")));
        }

        [Fact]
        public void RenameRenamesAFileAndAFolder()
        {
            using Devices devices = Devices.Quest(Devices.App + "/old.json", Devices.App + "/old/");
            devices.Run("rename", Devices.AppPath + @"\old.json", "new.json");
            devices.Run("rename", Devices.AppPath + @"\old", "new");
            Assert.True(File.Exists(devices.OnDevice("quest", Devices.App + "/new.json")));
            Assert.False(File.Exists(devices.OnDevice("quest", Devices.App + "/old.json")));
            Assert.True(Directory.Exists(devices.OnDevice("quest", Devices.App + "/new")));
            Assert.False(Directory.Exists(devices.OnDevice("quest", Devices.App + "/old")));
        }

        [Theory]
        [InlineData("deletefile", "Usage: deletefile <path>")]
        [InlineData("deletedirectory", "Usage: deletedirectory <path>")]
        [InlineData("deleteindirectory", "Usage: deleteindirectory <path>")]
        [InlineData("createdirectory", "Usage: createdirectory <path>")]
        [InlineData("copyfile save.json", "Usage: copyfile <source> <destination>")]
        public void AWrongArgumentCountPrintsTheUsage(string command, string usage)
        {
            using Devices devices = Devices.Quest(Devices.App + "/");
            // The InlineData text is split on spaces, so "copyfile save.json" passes two
            // arguments, one too few; the whole output must equal the usage line, so nothing else
            // may be printed.
            Assert.Equal(usage + "\n", devices.Run(command.Split(' ')));
        }
    }
}
