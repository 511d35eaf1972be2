/*
 * Checks what mtp_test does before any device command: a missing or unknown command, the choice of
 * device among several, and the listall description of every device. Each test runs the program as
 * a separate process and reads its output and the log file that Run points to the temporary
 * Desktop folder.
 */
using System.IO;
using Xunit;

namespace mtp_test.Tests
{
    public class StartTests
    {
        [Fact]
        public void NoCommandAndAnUnknownCommandAreReported()
        {
            using Devices devices = Devices.Quest(Devices.Shared + "/");
            Assert.Equal("No command specified. Please provide a command.\n", devices.Run());
            // The same message also reaches the log, with the prefix "Error: ".
            Assert.Contains("Error: No command specified.", File.ReadAllText(devices.Log));
            // Run still asserts exit code 0, so an unknown command is reported only in the printed
            // text.
            Assert.StartsWith("Invalid command. Supported commands: checkfolder, listfiles,", devices.Run("bogus"));
        }

        [Fact]
        public void TheFirstMatchingDeviceIsChosen()
        {
            using Devices devices = new Devices();
            // With no device folders at all, the message differs from the one shown when devices
            // exist but none matches.
            Assert.Equal("no devices found!\n", devices.Run("listjson"));
            // oppo passes only IsValid, which the bulk commands use. A device that refuses to connect matches nothing.
            devices.Add("0-locked", null, Devices.Shared + "/locked.json")
                .Add("a-printer", "Manufacturer=HP", Devices.Shared + "/printer.json")
                .Add("b-phone", "Manufacturer=OPPO", Devices.Shared + "/oppo.json");
            Assert.Equal("no android / oculus device found!\n", devices.Run("listjson"));
            Assert.Contains("no android / oculus device found!", File.ReadAllText(devices.Log));

            devices.Add("c-headset", "Manufacturer=Meta Platforms", Devices.Shared + "/meta.json")
                .Add("d-phone", "Manufacturer=samsung", Devices.Shared + "/samsung.json");
            // d-phone sorts after c-headset, so the absence of samsung.json shows that only one
            // device is read.
            string output = devices.Run("listjson");
            Assert.Contains(@"File: \Internal shared storage\meta.json", output);
            Assert.DoesNotContain("printer.json", output);
            Assert.DoesNotContain("oppo.json", output);
            Assert.DoesNotContain("samsung.json", output);
        }

        [Fact]
        public void ListAllDescribesEveryDevice()
        {
            using Devices devices = new Devices()
                .Add("a-printer", "Manufacturer=HP", Devices.Shared + "/")
                .Add("quest", "Manufacturer=Oculus\nModel=Quest 3\nProtocol=MTP\nSerialNumber=S1\nPnPDeviceID=usb#1\n"
                    + "FirmwareVersion=v9\nSyncPartner=PC\nFriendlyName=My Quest\nDescription=Headset", Devices.Shared + "/");
            // The printer is listed too, so listall, unlike the single-device commands, does not
            // filter by manufacturer.
            string output = devices.Run("listall");
            Assert.Contains("---\nMan: HP\n", output);
            // After "Man: ", each property is printed as "Name :value", and DeviceId is the device
            // folder's name.
            Assert.Contains("---\nMan: Oculus\nModel :Quest 3\nProtocol :MTP\nSerialNumber :S1\nPnPDeviceID :usb#1\n"
                + "FirmwareVersion :v9\nSyncPartner :PC\nFriendlyName :My Quest\nDescription :Headset\nDeviceId :quest\n", output);
            Assert.Contains("DeviceId :quest", File.ReadAllText(devices.Log));
        }
    }
}
