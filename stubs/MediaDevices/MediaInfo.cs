// Stand-in for the file, folder and storage descriptions of the MediaDevices package, used off Windows
// with the folder-backed device of MediaDevice.cs.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaDevices
{
    public class MediaFileInfo
    {
        internal MediaFileInfo(MediaDevice device, string disk)
        {
            Name = Path.GetFileName(disk);
            FullName = device.ToDevicePath(disk);
            Length = File.Exists(disk) ? (ulong)new FileInfo(disk).Length : 0;
        }

        public string Name { get; }
        public string FullName { get; }

        /// <summary>
        /// Bytes of a file; 0 for a folder.
        /// </summary>
        public ulong Length { get; }
    }

    public class MediaDirectoryInfo
    {
        private readonly MediaDevice device;
        private readonly string disk;

        internal MediaDirectoryInfo(MediaDevice device, string disk)
        {
            this.device = device;
            this.disk = disk;
            Name = Path.GetFileName(disk);
            FullName = device.ToDevicePath(disk);
        }

        public string Name { get; }
        public string FullName { get; }

        public IEnumerable<MediaFileInfo> EnumerateFiles(string searchPattern, SearchOption searchOption)
            => Directory.EnumerateFiles(disk, searchPattern, searchOption).Select(f => new MediaFileInfo(device, f));

        public IEnumerable<MediaDirectoryInfo> EnumerateDirectories()
            => Directory.EnumerateDirectories(disk).Select(d => new MediaDirectoryInfo(device, d));
    }

    public class MediaStorageInfo
    {
        internal MediaStorageInfo(ulong capacity, ulong freeSpaceInBytes)
        {
            Capacity = capacity;
            FreeSpaceInBytes = freeSpaceInBytes;
        }

        public ulong Capacity { get; }
        public ulong FreeSpaceInBytes { get; }
    }
}
