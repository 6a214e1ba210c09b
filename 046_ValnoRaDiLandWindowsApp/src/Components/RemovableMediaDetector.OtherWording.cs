/*
 * Decides which drives count as user media, ignoring floppy letters, fixed disks, hardware-key
 * sticks and the recovery volume. Initialize rebuilds a static ignore set from the drives ready at
 * that moment: A:\, B:\, every fixed drive and any removable drive that is a hardware key.
 * HasToIgnoreThisDrive consults that set and then re-examines the live drive.
 * ThereAreConnectedDrives uses HasToIgnoreThisDrive to find any remaining drive of the requested
 * types. Fixed drives that appear after Initialize are not in the set, so only the live checks
 * judge them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.WindowsApp.Utils;

namespace ValnoRa.DiLand.WindowsApp.Components
{
    public static class RemovableMediaDetector
    {
        #region Fields

        private static HashSet<string> drivesToIgnore = new HashSet<string>();

        #endregion

        #region Public methods

        public static bool HasToIgnoreThisDrive(string rootDirectory)
        {
            // The set is searched with Any and an ordinal case-insensitive comparison, because the
            // HashSet's own lookup would be case-sensitive.
            if (drivesToIgnore.Any(x => x.Equals(rootDirectory, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            // Check whether the USB connected drive is an hardware key
            DriveInfo usbDrive = IOUtils.GetReadyDrives().Where(x => x.RootDirectory.FullName.Equals(rootDirectory, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            // When no ready drive has this root, only the ignore set decides, so the result is
            // false.
            if (usbDrive != null)
            {
                // Check the key
                if (HardwareKeyUtils.IsHardwareKey(usbDrive))
                {
                    return true;
                }

                // Check recovery
                if (string.Equals(usbDrive.Name, "Y:\\", StringComparison.OrdinalIgnoreCase) && string.Equals(usbDrive.VolumeLabel, "RECOVERY", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public static void Initialize()
        {
            // Clearing first lets repeated calls reflect the drives present at the time of the
            // call.
            drivesToIgnore.Clear();

            drivesToIgnore.Add(@"A:\");
            drivesToIgnore.Add(@"B:\");

            bool ignore;
            // Only removable and fixed drives are enumerated. Every fixed drive is ignored, and a
            // removable one is ignored only when it is a hardware key.
            foreach (DriveInfo drive in IOUtils.GetReadyDrives(DriveType.Removable, DriveType.Fixed))
            {
                ignore = false;

                // Check if it's a fixed drive
                if (drive.DriveType == DriveType.Fixed)
                {
                    ignore = true;
                }
                else
                {
                    // Check the key
                    if (drive.DriveType == DriveType.Removable && HardwareKeyUtils.IsHardwareKey(drive))
                    {
                        ignore = true;
                    }
                }

                if (ignore)
                {
                    drivesToIgnore.Add(drive.RootDirectory.FullName);
                }
            }
        }

        public static bool ThereAreConnectedDrives(params DriveType[] driveTypes)
        {
            // Returns true on the first ready drive of the given types that is not ignored and
            // whose root directory exists. If no such drive exists, it returns false.
            foreach (DriveInfo drive in IOUtils.GetReadyDrives(driveTypes))
            {
                // Check the key
                if (HasToIgnoreThisDrive(drive.RootDirectory.FullName))
                {
                    continue;
                }

                // Check it he root directory exists
                DirectoryInfoEx info = new DirectoryInfoEx(drive.RootDirectory.FullName, false);
                if (info.Exists)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
