using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace mtp_test.Tests
{
    /// <summary>
    /// A temporary folder of devices for the MediaDevices stand-in, and a home folder with Desktop/ that takes
    /// the log. Run starts the built mtp_test as a user does and returns what it printed.
    /// </summary>
    public sealed class Devices : IDisposable
    {
        public const string Shared = "Internal shared storage";
        public const string App = Shared + "/Android/data/com.CysaVia.Explorer";
        public const string AppPath = @"\Internal shared storage\Android\data\com.CysaVia.Explorer";

        public readonly string Root = Directory.CreateTempSubdirectory("mtp_test").FullName;
        public string Folder => Path.Combine(Root, "devices");
        public string Log => Path.Combine(Root, "home", "Desktop", "mylog.txt");

        public Devices()
        {
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory(Path.GetDirectoryName(Log));
        }

        public static Devices Quest(params string[] entries) => new Devices().Add("quest", "Manufacturer=Oculus", entries);

        /// <summary>
        /// Makes a device with the given device.txt lines, or with no device.txt, and so refusing to connect, for
        /// null. An entry ending in / is a folder; any other is a file that holds its own path from the devices
        /// folder, e.g. "quest/Internal shared storage/a.json".
        /// </summary>
        public Devices Add(string name, string properties, params string[] entries)
        {
            Directory.CreateDirectory(OnDevice(name, ""));
            if (properties != null)
            {
                File.WriteAllText(OnDevice(name, "device.txt"), properties);
            }
            foreach (string entry in entries)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(OnDevice(name, entry)));
                if (!entry.EndsWith("/"))
                {
                    File.WriteAllText(OnDevice(name, entry), name + "/" + entry);
                }
            }
            return this;
        }

        public string OnDevice(string name, string entry) => Path.Combine(Folder, name, entry);

        public string Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = Root, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "mtp_test.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            start.Environment["MEDIADEVICES_ROOT"] = Folder;
            start.Environment["HOME"] = Path.Combine(Root, "home");
            start.Environment.Remove("XDG_CONFIG_HOME");
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output.Replace("\r", "");
        }

        public void Dispose() => Directory.Delete(Root, true);
    }
}
