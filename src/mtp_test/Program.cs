/*
 * Command-line front end that picks one connected media device by manufacturer substring, connects
 * it, and runs the command named by the first argument against it. Single-device commands receive
 * that device, while bulk commands ignore it and enumerate every device again, keeping those
 * IsValid accepts. Storage paths are built from the two root names "Internal storage" and
 * "Internal shared storage", and where both exist the shared name wins in GetRootPath,
 * CysaViaDirectoryExists and ValidateAndFixPath. Results go to standard output and progress and
 * errors go to the shared logger; most commands catch their own exceptions. A command that returns
 * normally is followed by a disconnect and exit code 0.
 */
using MediaDevices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;

namespace mtp_test
{
    public class Program
    {
        /// <summary>
        /// Matched case-insensitively as a prefix of folder names under Android\data, and also used
        /// as one of the exact folder names checked when that match finds nothing. The hard-coded
        /// paths elsewhere in this class spell out the same name in full.
        /// </summary>
        public const string CysaViaPackagePrefix = "com.CysaVia.Explorer";

        /// <summary>
        /// The log lives on the current user's desktop.
        /// </summary>
        public static string logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "mylog.txt");
        /// <summary>
        /// Shared by every static method in this class; it writes to the desktop file named in
        /// logFilePath.
        /// </summary>
        public static FileLogger logger = new FileLogger(logFilePath);

        /// <summary>
        /// Validates arguments, selects and connects one device, then dispatches on the command.
        /// Device selection runs before the switch, so every command, including clearlog and the
        /// bulk commands, ends early with an error when no matching device is attached.
        /// </summary>
        static void Main(string[] args)
        {
            logger = new FileLogger(logFilePath);

            // Checked before any device is enumerated, so a missing command never touches the
            // devices.
            if (args.Length == 0)
            {
                Console.WriteLine("No command specified. Please provide a command.");
                logger.Log("Error: No command specified. Please provide a command.");
                return;
            }

            // GetDevices lists every attached media device; Count enumerates the result here and
            // the loop below enumerates it again.
            IEnumerable<MediaDevice> devices = MediaDevice.GetDevices();
            if (devices.Count() == 0)
            {
                Console.WriteLine("no devices found!");
                logger.Log("Error: no devices found!");
                return;
            }

            MediaDevice? device = null;
            // The first device whose manufacturer contains any of these lowercase substrings is
            // used, and later matches are ignored. GetManufacturer connects each device it reads
            // and returns "" when that fails, so an unreadable device matches nothing and the loop
            // moves on. IsValid and ReconnectDevice each keep their own substring list, so a
            // change here does not carry over to them.
            foreach (MediaDevice d in devices)
            {
                if (GetManufacturer(d).ToLower().Contains("oculus")
                    || GetManufacturer(d).ToLower().Contains("quest")
                    || GetManufacturer(d).ToLower().Contains("meta")
                    || GetManufacturer(d).ToLower().Contains("android")
                    || GetManufacturer(d).ToLower().Contains("samsung")
                    || GetManufacturer(d).ToLower().Contains("valve")
                    || GetManufacturer(d).ToLower().Contains("vive")
                    || GetManufacturer(d).ToLower().Contains("focus")
                    || GetManufacturer(d).ToLower().Contains("htc")
                    || GetManufacturer(d).ToLower().Contains("pico")
                    || GetManufacturer(d).ToLower().Contains("mtp"))
                {
                    device = d;
                    break;
                }
            }

            // Reached when no manufacturer matched, including when every read failed and returned
            // "".
            if (device == null)
            {
                Console.WriteLine("no android / oculus device found!");
                logger.Log("Error: no android / oculus device found!");
                return;
            }

            // A failed Connect is printed and logged, but it does not stop the command below from
            // running.
            try
            {
                device.Connect();
            }
            catch (Exception e)
            {
                logger.Log(e.ToString());
                Console.WriteLine(e);
            }

            // Lowercased, so command names match case-insensitively; the remaining arguments keep
            // their case.
            string command = args[0].ToLower();
            switch (command)
            {
                case "clearlog":
                    logger.Clear();
                    break;
                case "checkfolder":
                    // This may create the app folder as a side effect, because
                    // CysaViaDirectoryExists falls back to CreateCysaViaDirectory.
                    bool exists = CysaViaDirectoryExists(device, true);
                    Console.WriteLine(exists);
                    break;
                case "listfiles":
                    // A device exposing both roots gets both listings, one after the other.
                    if (HasInternal(device))
                    {
                        ListDirectories(device, "\\Internal storage\\Android\\data\\com.CysaVia.Explorer");
                    }
                    if (HasInternalShared(device))
                    {
                        ListDirectories(device, "\\Internal shared storage\\Android\\data\\com.CysaVia.Explorer");
                    }
                    break;
                // Recurses through every folder under each storage root, not just the app folder.
                case "listfilesroot":
                    if (HasInternal(device))
                    {
                        ListDirectories(device, "\\Internal storage");
                    }
                    if (HasInternalShared(device))
                    {
                        ListDirectories(device, "\\Internal shared storage");
                    }
                    break;
                // Each call also scans the package folders of all roots, so with both roots
                // present the package JSON files are printed twice.
                case "listjson":
                    if (HasInternal(device))
                    {
                        ListJSONDirectories(device, "\\Internal storage");
                    }
                    if (HasInternalShared(device))
                    {
                        ListJSONDirectories(device, "\\Internal shared storage");
                    }
                    break;
                case "extract":
                    // Argument counts are exact: a missing or an extra argument prints the usage
                    // line and runs nothing.
                    if (args.Length != 3)
                    {
                        Console.WriteLine("Usage: extract <source> <destination>");
                        break;
                    }
                    ExtractFile(device, args[1], args[2]);
                    break;
                // The delete, extract and rename commands pass paths to the device unchanged,
                // while check, dir, createdirectory and copyfile first rewrite them with
                // ValidateAndFixPath.
                case "deletefile":
                    if (args.Length != 2)
                    {
                        Console.WriteLine("Usage: deletefile <path>");
                        break;
                    }
                    DeleteFile(device, args[1]);
                    break;
                case "deletedirectory":
                    if (args.Length != 2)
                    {
                        Console.WriteLine("Usage: deletedirectory <path>");
                        break;
                    }
                    DeleteDirectory(device, args[1]);
                    break;
                case "deleteindirectory":
                    if (args.Length != 2)
                    {
                        Console.WriteLine("Usage: deleteindirectory <path>");
                        break;
                    }
                    DeleteAllInDirectory(device, args[1]);
                    break;
                case "createdirectory":
                    if (args.Length != 2)
                    {
                        Console.WriteLine("Usage: createdirectory <path>");
                        break;
                    }
                    CreateDirectory(device, args[1]);
                    break;
                case "copyfile":
                    if (args.Length != 3)
                    {
                        Console.WriteLine("Usage: copyfile <source> <destination>");
                        break;
                    }
                    CopyFile(device, args[1], args[2]);
                    break;
                case "totalspace":
                    GetTotalSpace(device);
                    break;
                case "freespace":
                    GetFreeSpace(device);
                    break;
                // Prints the preferred app folder path, or an empty line when neither storage root
                // is found.
                case "root":
                    GetRootPath(device, true);
                    break;
                case "check":
                    if (args.Length != 2)
                    {
                        Console.WriteLine("Usage: check <path>");
                        break;
                    }
                    CheckFileExists(device, args[1]);
                    break;
                // Despite the name, this creates the directory when it is missing and prints
                // whether it exists afterwards.
                case "dir":
                    if (args.Length != 2)
                    {
                        Console.WriteLine("Usage: dir <path>");
                        break;
                    }
                    CheckDirExists(device, args[1]);
                    break;
                // Prints every enumerated device, not only the one selected above.
                case "listall":
                    ListAll(devices);
                    break;
                case "rename":
                    if (args.Length != 3)
                    {
                        Console.WriteLine("Usage: rename <path> <name>");
                        break;
                    }
                    Rename(device, args[1], args[2]);
                    break;

                // Bulk commands ignore the selected device and enumerate all devices again,
                // keeping those IsValid accepts.
                case "bulklistjson":
                    BulkListJSONDirectories();
                    break;
                case "bulkextract":
                    if (args.Length != 3)
                    {
                        Console.WriteLine("Usage: bulkextract <source> <destination>");
                        break;
                    }
                    BulkExtractFile(args[1], args[2]);
                    break;
                case "bulkdeletefile":
                    if (args.Length != 2)
                    {
                        Console.WriteLine("Usage: bulkdeletefile <path>");
                        break;
                    }
                    BulkDeleteFile(args[1]);
                    break;
                case "bulkcheckfolder":
                    BulkCheck();
                    break;
                default:
                    Console.WriteLine("Invalid command. Supported commands: checkfolder, listfiles, deletefile, deletedirectory, createdirectory, copyfile, totalspace, freespace, root");
                    logger.Log("Invalid command. Supported commands: checkfolder, listfiles, deletefile, deletedirectory, createdirectory, copyfile, totalspace, freespace, root");
                    break;
            }

            // Reached after any command that returns normally, including the usage-error branches,
            // so the exit code is 0 even when the command printed a failure.
            device.Disconnect();
            Environment.Exit(0);
        }

        /// <summary>
        /// Each property is read twice, once for the console and once for the log. The getters
        /// return null on failure, which string concatenation prints as nothing after the label.
        /// </summary>
        private static void ListAll(IEnumerable<MediaDevice> devices)
        {
            foreach (MediaDevice d in devices)
            {
                Console.WriteLine("---");
                Console.WriteLine("Man: " + GetManufacturer(d));
                Console.WriteLine("Model :" + GetModel(d));
                Console.WriteLine("Protocol :" + GetProtocol(d));
                Console.WriteLine("SerialNumber :" + GetSerialNumber(d));
                Console.WriteLine("PnPDeviceID :" + GetPnPDeviceID(d));
                Console.WriteLine("FirmwareVersion :" + GetFirmwareVersion(d));
                Console.WriteLine("SyncPartner :" + GetSyncPartner(d));
                Console.WriteLine("FriendlyName :" + GetFriendlyName(d));
                Console.WriteLine("Description :" + GetDescription(d));
                Console.WriteLine("DeviceId :" + GetDeviceId(d));
                logger.Log("---");
                logger.Log("Man: " + GetManufacturer(d));
                logger.Log("Model :" + GetModel(d));
                logger.Log("Protocol :" + GetProtocol(d));
                logger.Log("SerialNumber :" + GetSerialNumber(d));
                logger.Log("PnPDeviceID :" + GetPnPDeviceID(d));
                logger.Log("FirmwareVersion :" + GetFirmwareVersion(d));
                logger.Log("SyncPartner :" + GetSyncPartner(d));
                logger.Log("FriendlyName :" + GetFriendlyName(d));
                logger.Log("Description :" + GetDescription(d));
                logger.Log("DeviceId :" + GetDeviceId(d));
            }
        }

        /// <summary>
        /// When both roots exist, the shared path is assigned last and wins. With only "Internal
        /// storage" present, the internal path is returned, and with neither, the initial value is
        /// returned unchanged. Log controls only printing and logging, not the result.
        /// </summary>
        public static string GetRootPath(MediaDevice device, bool Log)
        {
            string path = "";
            if (HasInternal(device))
            {
                path = "\\Internal storage\\Android\\data\\com.CysaVia.Explorer"; // Internal memory
            }
            if (HasInternalShared(device))
            {
                path = "\\Internal shared storage\\Android\\data\\com.CysaVia.Explorer"; // Shared memory
            }
            if (Log)
            {
                Console.WriteLine(path);
                logger.Log("Root path: " + path);
            }
            return path;
        }
        /// <summary>
        /// Returns true when the app folder already exists. Otherwise it logs the miss (when Log is
        /// set) and returns CreateCysaViaDirectory's result, so true can mean the folder was just
        /// created. The path is chosen by the same rule as in GetRootPath.
        /// </summary>
        public static bool CysaViaDirectoryExists(MediaDevice device, bool Log)
        {
            string path = "";
            if (HasInternal(device))
            {
                path = "\\Internal storage\\Android\\data\\com.CysaVia.Explorer"; // Internal memory
            }
            if (HasInternalShared(device))
            {
                path = "\\Internal shared storage\\Android\\data\\com.CysaVia.Explorer"; // Shared memory
            }

            if (!device.DirectoryExists(path))
            {
                if (Log)
                {
                    logger.Log("Path does not exist: " + path);
                }

                return CreateCysaViaDirectory(device);
            }

            return true;
        }

        /// <summary>
        /// Probes the root name without a leading backslash, unlike the full paths built elsewhere,
        /// which start with "\".
        /// </summary>
        public static bool HasInternal(MediaDevice device)
        {
            if (device.DirectoryExists("Internal storage"))
            {
                return true;
            }
            return false;
        }
        public static bool HasInternalShared(MediaDevice device)
        {
            if (device.DirectoryExists("Internal shared storage"))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Creation is verified by a fresh DirectoryExists check; false covers both a directory
        /// still missing afterwards and any exception from the device.
        /// </summary>
        public static bool CreateCysaViaDirectory(MediaDevice device)
        {
            string path = "";
            if (HasInternal(device))
            {
                path = "\\Internal storage\\Android\\data\\com.CysaVia.Explorer"; // Internal memory
            }
            if (HasInternalShared(device))
            {
                path = "\\Internal shared storage\\Android\\data\\com.CysaVia.Explorer"; // Shared memory
            }

            try
            {
                logger.Log("Creating directory path: " + path);
                device.CreateDirectory(path);
                // The directory is checked again rather than relying on CreateDirectory having
                // returned without error.
                if (!device.DirectoryExists(path))
                {
                    logger.Log("Directory does not exist: " + path);
                    return false;
                }

                logger.Log("Directory exists: " + path);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Console.WriteLine("Could not create com.CysaVia.Explorer directory");
                logger.Log(e.ToString());
                logger.Log("ERROR: Could not create com.CysaVia.Explorer directory");
            }
            return false;
        }
        /// <summary>
        /// Depth-first: prints the files directly in directory, then recurses into each
        /// subdirectory. For example, "\A" holding file f and folder B with file g prints Directory
        /// \A, File \A\f, Directory \A\B, File \A\B\g. Device exceptions are not caught here and
        /// end the whole listing.
        /// </summary>
        public static void ListDirectories(MediaDevice device, string directory)
        {
            Console.WriteLine("Directory: " + directory);
            IEnumerable<MediaFileInfo> files = device.GetDirectoryInfo(directory).EnumerateFiles("*.*", SearchOption.TopDirectoryOnly);
            foreach (MediaFileInfo fi in files)
            {
                Console.WriteLine("File: " + fi.FullName);
            }

            IEnumerable<MediaDirectoryInfo> dirs = device.GetDirectoryInfo(directory).EnumerateDirectories();
            foreach (MediaDirectoryInfo dir in dirs)
            {
                ListDirectories(device, dir.FullName);
            }
        }

        /// <summary>
        /// Names are returned without a leading backslash, internal first, then shared. An
        /// exception while probing is logged, and the roots found so far are returned.
        /// </summary>
        public static List<string> GetStorageRoots(MediaDevice device)
        {
            List<string> roots = new List<string>();
            try
            {
                if (HasInternal(device))
                {
                    roots.Add("Internal storage");
                }
                if (HasInternalShared(device))
                {
                    roots.Add("Internal shared storage");
                }
            }
            catch (Exception e)
            {
                logger.Log("Could not read storage roots: " + e.ToString());
            }
            return roots;
        }

        /// <summary>
        /// For each storage root, collects the full paths of folders under Android\data whose names
        /// start with the prefix. For example, root "Internal storage" gives packageRoot "\Internal
        /// storage\Android\data", and each matching child there is added. A root with no match,
        /// including one where enumeration failed, falls back to checking the two known names
        /// directly. Results from all roots are combined into one list.
        /// </summary>
        public static List<string> EnumerateCysaViaPackageDirs(MediaDevice device)
        {
            List<string> dirs = new List<string>();
            foreach (string root in GetStorageRoots(device))
            {
                // Built with a leading backslash, the form that GetDirectoryInfo and
                // DirectoryExists receive elsewhere in this class.
                string packageRoot = "\\" + root + "\\Android\\data";
                int found = 0;
                try
                {
                    if (device.DirectoryExists(packageRoot))
                    {
                        IEnumerable<MediaDirectoryInfo> subdirs = device.GetDirectoryInfo(packageRoot).EnumerateDirectories();
                        foreach (MediaDirectoryInfo dir in subdirs)
                        {
                            // OrdinalIgnoreCase avoids culture-specific casing rules. For example,
                            // "com.cysavia.explorer.beta" matches the prefix.
                            if (dir.Name.StartsWith(CysaViaPackagePrefix, StringComparison.OrdinalIgnoreCase))
                            {
                                logger.Log("Found CysaVia package folder: " + dir.FullName);
                                dirs.Add(dir.FullName);
                                found++;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Log("Could not enumerate " + packageRoot + ": " + e.ToString());
                }

                // found counts matches for the current root only, so the fallback is decided
                // separately for each root.
                if (found == 0)
                {
                    // Each name here also starts with the prefix, so this branch matters only when
                    // enumeration found nothing, for example after it threw.
                    string[] knownPackages = { CysaViaPackagePrefix, "com.CysaVia.ExplorerHMSShared" };
                    foreach (string known in knownPackages)
                    {
                        string knownPath = packageRoot + "\\" + known;
                        try
                        {
                            if (device.DirectoryExists(knownPath))
                            {
                                logger.Log("Fell back to known package folder: " + knownPath);
                                dirs.Add(knownPath);
                            }
                        }
                        catch (Exception e)
                        {
                            logger.Log("Could not check " + knownPath + ": " + e.ToString());
                        }
                    }
                }
            }
            return dirs;
        }

        /// <summary>
        /// Prints only the *.json files directly inside directory. A missing directory returns
        /// silently and any device error is logged rather than thrown, so callers can probe folders
        /// that may not exist.
        /// </summary>
        public static void PrintJsonFilesIn(MediaDevice device, string directory)
        {
            try
            {
                if (!device.DirectoryExists(directory))
                {
                    return;
                }
                // TopDirectoryOnly means JSON files in subfolders, such as "files", need their own
                // call.
                IEnumerable<MediaFileInfo> files = device.GetDirectoryInfo(directory).EnumerateFiles("*.json", SearchOption.TopDirectoryOnly);
                foreach (MediaFileInfo fi in files)
                {
                    if (fi != null)
                    {
                        Console.WriteLine("File: " + fi.FullName);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Log("Could not list json in " + directory + ": " + e.ToString());
            }
        }

        /// <summary>
        /// Checks each package folder and its "files" subfolder; either may be absent without
        /// error.
        /// </summary>
        public static void PrintCysaViaPackageJson(MediaDevice device)
        {
            foreach (string packageDir in EnumerateCysaViaPackageDirs(device))
            {
                PrintJsonFilesIn(device, packageDir);
                PrintJsonFilesIn(device, packageDir + "\\files");
            }
        }

        /// <summary>
        /// Prints the JSON files at the top of directory only, then runs the package-folder scan,
        /// which covers every storage root regardless of directory. Errors from the first part are
        /// not caught here.
        /// </summary>
        public static void ListJSONDirectories(MediaDevice device, string directory)
        {
            Console.WriteLine("Directory: " + directory);
            IEnumerable<MediaFileInfo> files = device.GetDirectoryInfo(directory).EnumerateFiles("*.json", SearchOption.TopDirectoryOnly);
            foreach (MediaFileInfo fi in files)
            {
                Console.WriteLine("File: " + fi.FullName);
            }

            PrintCysaViaPackageJson(device);
        }

        /// <summary>
        /// The path is normalized first: forward slashes, and storage name rewritten.
        /// The check therefore depends on the device accepting that form.
        /// </summary>
        public static bool CheckFileExists(MediaDevice device, string path)
        {
            path = ValidateAndFixPath(device, path);

            logger.Log("CheckFileExists: Checking file exists at: " + path);
            if (device.FileExists(path))
            {
                logger.Log("CheckFileExists: File does exist");
                // Prints "True" or "False", the console form of a bool.
                Console.WriteLine(true);
                return true;
            }
            logger.Log("CheckFileExists: File does not exist for device: " + GetManufacturer(device));

            Console.WriteLine(false);
            return false;
        }
        /// <summary>
        /// Unlike CheckFileExists, this turns the normalized path back to backslashes before use.
        /// </summary>
        public static bool CheckDirExists(MediaDevice device, string path)
        {
            path = ValidateAndFixPath(device, path);
            // Example: the normalized "/Internal shared storage/Android/data" becomes "\Internal
            // shared storage\Android\data".
            path = path.Replace(@"/", @"\");

            logger.Log("CheckDirExists: Checking dir exists at: " + path);
            if (device.DirectoryExists(path))
            {
                logger.Log("CheckDirExists: Dir does exist");
                Console.WriteLine(true);
                return true;
            }
            logger.Log("CheckDirExists: Dir does not exist");

            // A missing directory is created here. The printed and returned value is the existence
            // check after that attempt, so false means the creation did not take effect.
            CreateDirectory(device, path);

            bool exists = device.DirectoryExists(path);
            Console.WriteLine(exists);
            return exists;
        }

        /// <summary>
        /// Errors are printed and logged, never thrown, so callers such as CopyFile continue after
        /// a failed delete.
        /// </summary>
        public static void DeleteFile(MediaDevice device, string path)
        {
            try
            {
                logger.Log("Delete File: Attempting to delete file: " + path);
                device.DeleteFile(path);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Console.WriteLine("Could not delete file at path: " + path);
                logger.Log(e.ToString());
                logger.Log("Could not delete file at path: " + path);
            }
        }
        public static void DeleteDirectory(MediaDevice device, string path)
        {
            try
            {
                logger.Log("Delete Directory: Deleting directory at: " + path);
                // false is passed as the recursive flag, so only the named directory itself is
                // targeted. A failure is caught and logged.
                device.DeleteDirectory(path, false);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Console.WriteLine("Could not delete directory at path: " + path);
                logger.Log(e.ToString());
                logger.Log("Could not delete directory at path: " + path);
            }
        }

        /// <summary>
        /// Deletes only the files that EnumerateFiles returns for path; subfolders and the folder
        /// itself stay. Each file is checked before deletion, and the first exception ends the
        /// loop, leaving the remaining files in place.
        /// </summary>
        public static void DeleteAllInDirectory(MediaDevice device, string path)
        {
            try
            {
                logger.Log("Delete Directory: Deleting directory at: " + path);
                // The list is taken in full before any deletion, so deleting does not change the
                // sequence being walked.
                List<string> files = device.EnumerateFiles(path).ToList();
                logger.Log("Num files to delete in directory:" + path + " " + files.Count);
                foreach (string f in files)
                {
                    logger.Log("Checking if does exist:" + f);
                    if (device.FileExists(f))
                    {
                        logger.Log("File does exist, deleting it:" + f);
                        device.DeleteFile(f);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Console.WriteLine("Could not delete files in dir at path: " + path);
                logger.Log(e.ToString());
                logger.Log("Could not delete files in dir at path: " + path);
            }
        }

        /// <summary>
        /// Downloads src from the device into a local file at dest, creating missing local folders
        /// first. Success and failure each print one line starting with "COPIED:" or "FAILED:".
        /// </summary>
        public static void ExtractFile(MediaDevice device, string src, string dest)
        {
            try
            {
                logger.Log("Extracting file from device: " + src + " to " + dest);
                // For a bare file name such as "out.json", GetDirectoryName returns "" and the file
                // goes to the working folder.
                string directoryPath = Path.GetDirectoryName(dest);
                if (directoryPath != "" && !Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                // FileMode.Create replaces an existing local file at dest. The using block closes
                // it even when the download throws.
                using (var fileStream = new FileStream(dest, FileMode.Create, FileAccess.Write))
                {
                    device.DownloadFile(src, fileStream);
                }

                logger.Log("File successfully extracted to: " + dest);
                Console.WriteLine("COPIED: "+src+" TO "+dest);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Console.WriteLine("Could not extract file to path: " + dest);
                logger.Log(e.ToString());
                logger.Log("Could not extract file to path: " + dest);
                Console.WriteLine("FAILED: " + src + " TO " + dest);
            }
        }

        /// <summary>
        /// Normalizes the path, turns separators back to backslashes, then asks the device to
        /// create it. Errors are logged and printed but not returned, so callers check existence
        /// themselves, as CheckDirExists does.
        /// </summary>
        public static void CreateDirectory(MediaDevice device, string path)
        {
            path = ValidateAndFixPath(device, path);
            path = path.Replace(@"/", @"\");

            logger.Log("Create Directory: Creating directory at: " + path);
            try
            {
                device.CreateDirectory(path);
            }
            catch (Exception e)
            {
                logger.Log("CreateDirectory: Failed to create directory");
                logger.Log(e.ToString());
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// Uploads a local file to the device. Both paths go through ValidateAndFixPath, so the
        /// local source path has its storage names rewritten too.
        /// </summary>
        public static void CopyFile(MediaDevice device, string src, string dest)
        {
            src = ValidateAndFixPath(device, src);
            dest = ValidateAndFixPath(device, dest);

            src = src.Replace(@"/", @"\");
            dest = dest.Replace(@"/", @"\");

            logger.Log("Copy File: Copying file from: " + src + " to " + dest);
            // The target folder's listing is only logged. It is read outside the try block, so a
            // device error here propagates to the caller.
            logger.Log(Path.GetDirectoryName(dest));
            String[] files = device.GetFiles(Path.GetDirectoryName(dest));
            logger.Log(String.Join(",", files));


            try
            {
                // The source is opened first, so a missing or locked local source ends in the catch
                // with the old target still in place.
                using (var fileStream = new FileStream(src, FileMode.Open, FileAccess.Read))
                {
                    // An existing target is removed before uploading. DeleteFile reports its own
                    // errors, so the upload is still attempted after a failed delete.
                    if (device.FileExists(dest))
                    {
                        logger.Log("Copy File: File already exists");
                        DeleteFile(device, dest);
                    }

                    // The upload reads from the local stream opened above, which stays open until
                    // this call returns.
                    device.UploadFile(fileStream, dest);

                    logger.Log("Copy File: Completed copying file to: " + dest);
                    Console.WriteLine("Completed");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to copy file from: " + src + " to " + dest);
                Console.WriteLine(e.ToString());
                logger.Log("CreateDirectory: Failed to copy file from: " + src + " to " + dest);
                logger.Log(e.ToString());
            }
        }

        /// <summary>
        /// Paths go to the device as given, and exceptions are not caught here, so a failed rename
        /// propagates to Main, which does not catch it.
        /// </summary>
        public static void Rename(MediaDevice device, string src, string name)
        {
            logger.Log("Rename: Renaming file at: " + src + " to: " + name);

            device.Rename(src, name);
        }

        /// <summary>
        /// Rewrites a path into this device's storage naming. Example on a device exposing only
        /// shared storage: "\Internal storage\Android\data\X" becomes "/Internal shared
        /// storage/Android/data/X".
        /// </summary>
        private static string ValidateAndFixPath(MediaDevice device, string inputPath)
        {
            if (string.IsNullOrEmpty(inputPath))
            {
                throw new ArgumentException("Input path is null or empty.");
            }

            // Splitting on invalid path characters removes them, and Path.Combine rejoins the
            // pieces, adding a directory separator between pieces that lack one. A path with no
            // invalid characters comes back unchanged.
            string path = Path.Combine(inputPath.Split(Path.GetInvalidPathChars()));
            // The two rewrites run in this order. When both roots exist, a path first becomes
            // "Internal storage" and is then rewritten to "Internal shared storage", matching the
            // shared-first choice in GetRootPath.
            if (HasInternal(device))
            {
                // The storage name is matched ignoring case, so mixed-case input such as "Internal
                // Shared Storage" is also caught. The rest of the path keeps its case.
                path = path.Replace("internal shared storage", "Internal storage", StringComparison.OrdinalIgnoreCase);
            }
            if (HasInternalShared(device))
            {
                // "internal storage" is not a substring of "internal shared storage", so this
                // rewrite never changes a path that already uses the shared name.
                path = path.Replace("internal storage", "Internal shared storage", StringComparison.OrdinalIgnoreCase);
            }

            // Removes carriage returns and line feeds anywhere in the path; for example "abc\r\n"
            // becomes "abc".
            path = System.Text.RegularExpressions.Regex.Replace(path, @"[\r\n]+", "");
            path = path.Replace("\n", "").Replace("\r", "");

            // The output uses forward slashes, and callers that need backslashes convert back. A
            // single pass collapses pairs: "a//b" becomes "a/b", while "a///b" becomes "a//b".
            path = path.Replace('\\', '/');
            path = path.Replace("//", "/");

            return path;
        }

        /// <summary>
        /// Reports the first storage's free bytes plus the bytes already used by the app folder, so
        /// the folder's current contents count as available. Example: 1,000 bytes free and folder
        /// files of 200 and 100 bytes give 1,300.
        /// </summary>
        public static ulong GetFreeSpace(MediaDevice device)
        {

            IEnumerable<string> storageDescriptions = device.FunctionalObjects(FunctionalCategory.Storage);
            // Only the first storage object the device reports is used; an empty list makes First
            // throw.
            MediaStorageInfo storageInfo = device.GetStorageInfo(storageDescriptions.First());

            ulong availableSpace = storageInfo.FreeSpaceInBytes;
            logger.Log("Free space: " + availableSpace);

            // Called with Log set to false, but it still creates the folder when it is missing.
            if (CysaViaDirectoryExists(device, false))
            {
                string root = GetRootPath(device, false);
                logger.Log("Root: " + root);
                ulong existingSize = 0;

                // Entries are sized in parallel, so the total is summed with Interlocked.Add; a
                // plain += on the shared total could lose updates.
                Parallel.ForEach(device.EnumerateFileSystemEntries(root, "*.*", SearchOption.AllDirectories), file =>
                {
                    MediaFileInfo fileinfo = device.GetFileInfo(file);
                    System.Threading.Interlocked.Add(ref existingSize, fileinfo.Length);
                });

                logger.Log("Existing WW folder space: " + existingSize);
                availableSpace += existingSize;
            }

            logger.Log("Final Free Space: " + availableSpace);
            Console.WriteLine(availableSpace);

            return availableSpace;
        }
        /// <summary>
        /// Prints and returns the Capacity of the first storage object, without the app-folder
        /// adjustment that GetFreeSpace makes.
        /// </summary>
        public static ulong GetTotalSpace(MediaDevice device)
        {

            IEnumerable<string> storageDescriptions = device.FunctionalObjects(FunctionalCategory.Storage);
            MediaStorageInfo storageInfo = device.GetStorageInfo(storageDescriptions.First());

            ulong totalSpace = storageInfo.Capacity;
            Console.WriteLine(totalSpace);
            logger.Log("Total space: " + totalSpace);

            return totalSpace;
        }

        /// <summary>
        /// Repeats Main's selection and connection without logging lookup failures. Returns a
        /// connected device, or null when none is found or Connect throws.
        /// </summary>
        public static MediaDevice? ReconnectDevice()
        {
            IEnumerable<MediaDevice> devices = MediaDevice.GetDevices();
            if (devices.Count() == 0)
            {
                Console.WriteLine("no devices found!");
                return null;
            }

            MediaDevice? device = null;
            foreach (MediaDevice d in devices)
            {
                if (GetManufacturer(d).ToLower().Contains("oculus")
                    || GetManufacturer(d).ToLower().Contains("quest")
                    || GetManufacturer(d).ToLower().Contains("android")
                    || GetManufacturer(d).ToLower().Contains("samsung")
                    || GetManufacturer(d).ToLower().Contains("valve")
                    || GetManufacturer(d).ToLower().Contains("vive")
                    || GetManufacturer(d).ToLower().Contains("focus")
                    || GetManufacturer(d).ToLower().Contains("pico")
                    || GetManufacturer(d).ToLower().Contains("mtp"))
                {
                    device = d;
                    break;
                }
            }

            if (device == null)
            {
                Console.WriteLine("no android / oculus device found!");
                return null;
            }

            try
            {
                device.Connect();
                return device;
            }
            catch (Exception e)
            {
                logger.Log(e.ToString());
                Console.WriteLine(e);
            }

            return null;
        }

        /// <summary>
        /// Example output with 1000 free and 64000 total bytes:
        /// {"available":"1000","total":"64000"}.
        /// </summary>
        public static string GetSpaceJSON(MediaDevice device)
        {
            IEnumerable<string> storageDescriptions = device.FunctionalObjects(FunctionalCategory.Storage);
            MediaStorageInfo storageInfo = device.GetStorageInfo(storageDescriptions.First());

            ulong availableSpace = storageInfo.FreeSpaceInBytes;
            ulong totalSpace = storageInfo.Capacity;

            // The values are serialized as JSON strings, not numbers, because the dictionary maps
            // string to string.
            Dictionary<string, string> returnval = new Dictionary<string, string> { { "available", availableSpace.ToString() }, { "total", totalSpace.ToString() } };
            var json = System.Text.Json.JsonSerializer.Serialize(returnval);
            Console.WriteLine(json);
            return json;
        }

        /// <summary>
        /// This connects the device as a side effect, so the manufacturer can be read before a
        /// command runs. Any failure returns "", so a device that cannot be read matches nothing.
        /// </summary>
        public static string GetManufacturer(MediaDevice device)
        {
            try
            {
                if (!device.IsConnected)
                {
                    device.Connect();
                }
                return device.Manufacturer;
            }
            catch (Exception e)
            {
                return "";
            }
        }
        /// <summary>
        /// Like the other property getters below, this returns null when the read throws.
        /// EscapeJson maps null to "", and string concatenation prints it as nothing.
        /// </summary>
        public static string GetModel(MediaDevice device)
        {
            try
            {
                return device.Model;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public static string GetProtocol(MediaDevice device)
        {
            try
            {
                return device.Protocol;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public static string GetSerialNumber(MediaDevice device)
        {
            try
            {
                return device.SerialNumber;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public static string GetPnPDeviceID(MediaDevice device)
        {
            try
            {
                return device.PnPDeviceID;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public static string GetFirmwareVersion(MediaDevice device)
        {
            try
            {
                return device.FirmwareVersion;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public static string GetSyncPartner(MediaDevice device)
        {
            try
            {
                return device.SyncPartner;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public static string GetFriendlyName(MediaDevice device)
        {
            try
            {
                return device.FriendlyName;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public static string GetDescription(MediaDevice device)
        {
            try
            {
                return device.Description;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        public static string GetDeviceId(MediaDevice device)
        {
            try
            {
                return device.DeviceId;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs the same extract for every device IsValid accepts. All devices write to the same
        /// dest, so when several hold src, the last one's copy is what remains on disk.
        /// </summary>
        public static void BulkExtractFile(string src, string dest)
        {
            IEnumerable<MediaDevice> devices = MediaDevice.GetDevices();
            foreach (MediaDevice device in devices)
            {
                if (IsValid(device) == false)
                {
                    continue;
                }

                if (!device.IsConnected)
                {
                    device.Connect();
                }

                try
                {
                    logger.Log("Extracting file from device: " + src + " to " + dest);
                    string directoryPath = Path.GetDirectoryName(dest);
                    if (directoryPath != "" && !Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    // The existence check runs before the local file is opened, so a device
                    // without src leaves any existing dest untouched.
                    if (device.FileExists(src))
                    {
                        using (var fileStream = new FileStream(dest, FileMode.Create, FileAccess.Write))
                        {
                            device.DownloadFile(src, fileStream);

                            logger.Log("File successfully extracted to: " + dest);
                            Console.WriteLine("COPIED: " + src + " TO " + dest);
                        }
                    }
                    else
                    {
                        // GetManufacturer connects if needed and returns "" on failure, so
                        // building this message does not throw.
                        logger.Log("File does not exist: " + src + " for device: " + GetManufacturer(device));
                        Console.WriteLine("File does not exist" + src + " for device: " + GetManufacturer(device));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Console.WriteLine("Could not extract file to path: " + dest);
                    logger.Log(e.ToString());
                    logger.Log("Could not extract file to path: " + dest);
                    Console.WriteLine("FAILED: " + src + " TO " + dest);
                }
            }
        }
        /// <summary>
        /// Attempts the same delete on every valid device. "Deleted successfully" is printed once
        /// for each device whose delete did not throw.
        /// </summary>
        public static void BulkDeleteFile(string path)
        {
            IEnumerable<MediaDevice> devices = MediaDevice.GetDevices();
            foreach (MediaDevice device in devices)
            {
                if (IsValid(device) == false)
                {
                    continue;
                }

                if (!device.IsConnected)
                {
                    device.Connect();
                }

                try
                {


                    logger.Log("Delete File: Attempting to delete file: " + path);
                    device.DeleteFile(path);
                    Console.WriteLine("Deleted successfully");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Console.WriteLine("Could not delete file at path: " + path);
                    logger.Log(e.ToString());
                    logger.Log("Could not delete file at path: " + path);
                }
            }
        }

        /// <summary>
        /// For each valid device, prints the JSON files at the top of each storage root, then those
        /// in the package folders. Errors in the root scans are dropped silently so one root cannot
        /// stop the rest, while package-scan errors are logged.
        /// </summary>
        public static void BulkListJSONDirectories()
        {
            IEnumerable<MediaDevice> devices = MediaDevice.GetDevices();
            foreach (MediaDevice device in devices)
            {
                if (IsValid(device) == false)
                {
                    continue;
                }

                if (!device.IsConnected)
                {
                    device.Connect();
                }
                try
                {
                    // HasInternal probes "Internal storage" without the leading backslash, and
                    // this then checks the "\Internal storage" form that the listing uses.
                    if (HasInternal(device))
                    {
                        if (device.DirectoryExists("\\Internal storage"))
                        {
                            IEnumerable<MediaFileInfo> files = device.GetDirectoryInfo("\\Internal storage").EnumerateFiles("*.json", SearchOption.TopDirectoryOnly);
                            foreach (MediaFileInfo fi in files)
                            {
                                if (fi != null)
                                {
                                    Console.WriteLine("File: " + fi.FullName);
                                }
                            }
                        }
                    }
                }
                catch (Exception e) { }
                try
                {
                    if (HasInternalShared(device))
                    {
                        if (device.DirectoryExists("\\Internal shared storage"))
                        {
                            IEnumerable<MediaFileInfo> files = device.GetDirectoryInfo("\\Internal shared storage").EnumerateFiles("*.json", SearchOption.TopDirectoryOnly);
                            foreach (MediaFileInfo fi in files)
                            {
                                if (fi != null)
                                {
                                    Console.WriteLine("File: " + fi.FullName);
                                }
                            }
                        }
                    }
                }
                catch (Exception e) { }
                try
                {
                    PrintCysaViaPackageJson(device);
                }
                catch (Exception e)
                {
                    logger.Log("Could not scan package folders: " + e.ToString());
                }

            }
        }

        /// <summary>
        /// Accepts a device whose manufacturer contains one of these lowercase substrings and which
        /// is, or can be made, connected. GetManufacturer already tries to connect. The check below
        /// connects again only if the device is still not connected, and an exception from that
        /// Connect propagates to the caller.
        /// </summary>
        public static bool IsValid(MediaDevice d)
        {
            if (GetManufacturer(d).ToLower().Contains("oculus")
                        || GetManufacturer(d).ToLower().Contains("quest")
                        || GetManufacturer(d).ToLower().Contains("meta")
                        || GetManufacturer(d).ToLower().Contains("android")
                        || GetManufacturer(d).ToLower().Contains("oppo")
                        || GetManufacturer(d).ToLower().Contains("samsung")
                        || GetManufacturer(d).ToLower().Contains("valve")
                        || GetManufacturer(d).ToLower().Contains("vive")
                        || GetManufacturer(d).ToLower().Contains("focus")
                        || GetManufacturer(d).ToLower().Contains("htc")
                        || GetManufacturer(d).ToLower().Contains("pico")
                        || GetManufacturer(d).ToLower().Contains("mtp"))
            {
                if (!d.IsConnected)
                {
                    d.Connect();
                }
                if (d.IsConnected)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds a JSON array by hand, one object per valid device. CysaViaDirectoryExists
        /// creates any missing folder, so DirectoryExists reflects the state after creation.
        /// </summary>
        public static string BulkCheck()
        {
            IEnumerable<MediaDevice> devices = MediaDevice.GetDevices();

            // The array is built by string concatenation, so each string value goes through
            // EscapeJson before being placed between quotes.
            string jsonOutput = "[";
            bool first = true;

            foreach (MediaDevice device in devices)
            {
                if (!IsValid(device)) continue;

                bool exists = CysaViaDirectoryExists(device, true);

                // A comma goes before every object except the first, so no leading or trailing
                // comma appears, and no valid devices give "[]".
                if (!first) jsonOutput += ",";
                jsonOutput += "{";
                jsonOutput += $"\"Model\":\"{EscapeJson(GetModel(device))}\",";
                jsonOutput += $"\"Manufacturer\":\"{EscapeJson(GetManufacturer(device))}\",";
                jsonOutput += $"\"FriendlyName\":\"{EscapeJson(GetFriendlyName(device))}\",";
                jsonOutput += $"\"DeviceId\":\"{EscapeJson(GetDeviceId(device))}\",";
                // Written as a bare JSON literal, not a quoted string.
                jsonOutput += $"\"DirectoryExists\":{(exists ? "true" : "false")}";
                jsonOutput += "}";

                first = false;
            }

            jsonOutput += "]";
            Console.WriteLine(jsonOutput);
            return jsonOutput;
        }

        /// <summary>
        /// Escapes only backslashes and double quotes; null and empty input both give "".
        /// </summary>
        private static string EscapeJson(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            // Backslashes are escaped first. For 5" the result is 5\". If quotes went first, the
            // inserted backslash would then be doubled, giving 5\\".
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
