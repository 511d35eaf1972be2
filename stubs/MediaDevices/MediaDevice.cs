// Stand-in for the MediaDevices package and for the device itself, used off Windows, where there is no
// Windows Portable Devices. A device is a folder directly in the folder that MEDIADEVICES_ROOT names:
// device.txt in it holds the device's properties as Name=Value lines, and each folder in it is one storage.
// A device folder with no device.txt refuses to connect. Device paths take \ or /, and each name matches the
// name on disk ignoring case.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaDevices
{
    public enum FunctionalCategory
    {
        Storage
    }

    public class MediaDevice
    {
        private readonly string folder;
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        private MediaDevice(string folder)
        {
            this.folder = folder;
            string file = Path.Combine(folder, "device.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        properties[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }
                }
            }
        }

        /// <summary>
        /// One device per folder in MEDIADEVICES_ROOT, in name order. None when it is unset or missing.
        /// </summary>
        public static IEnumerable<MediaDevice> GetDevices()
        {
            string root = Environment.GetEnvironmentVariable("MEDIADEVICES_ROOT");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return new List<MediaDevice>();
            }
            return Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal).Select(d => new MediaDevice(d)).ToList();
        }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            if (!File.Exists(Path.Combine(folder, "device.txt")))
            {
                throw new IOException("The device did not answer.");
            }
            IsConnected = true;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public string Manufacturer => Property("Manufacturer");
        public string Model => Property("Model");
        public string Protocol => Property("Protocol");
        public string SerialNumber => Property("SerialNumber");
        public string PnPDeviceID => Property("PnPDeviceID");
        public string FirmwareVersion => Property("FirmwareVersion");
        public string SyncPartner => Property("SyncPartner");
        public string FriendlyName => Property("FriendlyName");
        public string Description => Property("Description");
        public string DeviceId => Path.GetFileName(folder);

        public bool DirectoryExists(string path) => Directory.Exists(ToDisk(path));

        public bool FileExists(string path) => File.Exists(ToDisk(path));

        public void CreateDirectory(string path) => Directory.CreateDirectory(ToDisk(path));

        public void DeleteFile(string path)
        {
            string disk = ToDisk(path);
            if (!File.Exists(disk))
            {
                throw new FileNotFoundException("No such file on the device: " + path);
            }
            File.Delete(disk);
        }

        /// <summary>
        /// A folder with contents is refused (IOException) unless recursive is set.
        /// </summary>
        public void DeleteDirectory(string path, bool recursive) => Directory.Delete(ToDisk(path), recursive);

        public IEnumerable<string> EnumerateFiles(string path) => Directory.EnumerateFiles(ToDisk(path)).Select(ToDevicePath);

        public string[] GetFiles(string path) => EnumerateFiles(path).ToArray();

        public IEnumerable<string> EnumerateFileSystemEntries(string path, string searchPattern, SearchOption searchOption)
            => Directory.EnumerateFileSystemEntries(ToDisk(path), searchPattern, searchOption).Select(ToDevicePath);

        public MediaDirectoryInfo GetDirectoryInfo(string path) => new MediaDirectoryInfo(this, ToDisk(path));

        public MediaFileInfo GetFileInfo(string path) => new MediaFileInfo(this, ToDisk(path));

        public void DownloadFile(string path, Stream stream)
        {
            using (FileStream file = File.OpenRead(ToDisk(path)))
            {
                file.CopyTo(stream);
            }
        }

        /// <summary>
        /// Refuses (IOException) to write over a file that is there.
        /// </summary>
        public void UploadFile(Stream stream, string path)
        {
            using (FileStream file = new FileStream(ToDisk(path), FileMode.CreateNew))
            {
                stream.CopyTo(file);
            }
        }

        public void Rename(string path, string newName)
        {
            string disk = ToDisk(path);
            string target = Path.Combine(Path.GetDirectoryName(disk), newName);
            if (File.Exists(disk))
            {
                File.Move(disk, target);
            }
            else
            {
                Directory.Move(disk, target);
            }
        }

        /// <summary>
        /// One id per storage: the storage folder's name.
        /// </summary>
        public IEnumerable<string> FunctionalObjects(FunctionalCategory category)
        {
            ThrowIfNotConnected();
            return Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal).Select(Path.GetFileName).ToList();
        }

        /// <summary>
        /// Capacity comes from device.txt; the free space is what the storage's files leave of it.
        /// </summary>
        public MediaStorageInfo GetStorageInfo(string storageId)
        {
            ulong used = (ulong)Directory.EnumerateFiles(ToDisk(storageId), "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
            ulong capacity = ulong.TryParse(Property("Capacity"), out ulong value) ? value : 0;
            return new MediaStorageInfo(capacity, capacity > used ? capacity - used : 0);
        }

        private string Property(string name)
        {
            ThrowIfNotConnected();
            return properties.TryGetValue(name, out string value) ? value : "";
        }

        /// <summary>
        /// The folder on disk for a device path; a name that is not there yet is kept as given.
        /// </summary>
        private string ToDisk(string path)
        {
            ThrowIfNotConnected();
            string disk = folder;
            foreach (string part in (path ?? "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string found = Directory.Exists(disk)
                    ? Directory.EnumerateFileSystemEntries(disk).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase))
                    : null;
                disk = found ?? Path.Combine(disk, part);
            }
            return disk;
        }

        private void ThrowIfNotConnected()
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("The device is not connected.");
            }
        }

        /// <summary>
        /// The device path of a file or folder on disk, as \Storage\Folder\file.
        /// </summary>
        internal string ToDevicePath(string disk) => "\\" + Path.GetRelativePath(folder, disk).Replace(Path.DirectorySeparatorChar, '\\');
    }
}
