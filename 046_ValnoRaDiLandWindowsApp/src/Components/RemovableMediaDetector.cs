/*
 * Decides whether connected drives count as user media or should be ignored. Initialize rebuilds a
 * static set of drives to skip: A:, B:, every fixed drive ready at that moment, and removable
 * drives that are hardware keys. HasToIgnoreThisDrive checks that set and then repeats the
 * hardware-key and recovery-volume tests live, so drives added after Initialize are still judged.
 * ThereAreConnectedDrives uses it to report whether any ready drive of the given types is left.
 */
using ValnoRa.Base.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValnoRa.DiLand.WindowsApp.Components
{
    public static class RemovableMediaDetector
    {
        /// <summary>
        /// Filled by Initialize; until it has run, the set is empty and fixed drives are not
        /// ignored.
        /// </summary>
        private static HashSet<string> drivesToIgnore = new HashSet<string>();

        public static bool HasToIgnoreThisDrive(string rootDirectory)
        {
            if (drivesToIgnore.Any(x => x.Equals(rootDirectory,
                StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            // A drive that is not ready or not found is not ignored unless it is already in the
            // set.
            DriveInfo driveInfo = IOUtils.GetReadyDrives().Where(x => x.RootDirectory.FullName.Equals(
                rootDirectory, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

            if (driveInfo != null)
            {
                if (Utils.HardwareKeyUtils.IsHardwareKey(driveInfo))
                {
                    return true;
                }

                // Only a drive mounted at Y: with the volume label RECOVERY is skipped by this
                // rule, matched without regard to case.
                if (string.Equals(driveInfo.Name, "Y:\\", StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(driveInfo.VolumeLabel, "RECOVERY", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public static void Initialize()
        {
            drivesToIgnore.Clear();
            drivesToIgnore.Add(@"A:\");
            drivesToIgnore.Add(@"B:\");

            // Only drives present and ready now are recorded, so a fixed drive attached later is
            // not in the set.
            foreach (DriveInfo driveInfo in IOUtils.GetReadyDrives(
                DriveType.Removable, DriveType.Fixed))
            {
                bool ignore = false;

                if (driveInfo.DriveType == DriveType.Fixed)
                {
                    ignore = true;
                }
                else if (driveInfo.DriveType == DriveType.Removable)
                {
                    if (Utils.HardwareKeyUtils.IsHardwareKey(driveInfo))
                    {
                        ignore = true;
                    }
                }

                if (ignore)
                {
                    drivesToIgnore.Add(driveInfo.RootDirectory.FullName);
                }
            }
        }

        public static bool ThereAreConnectedDrives(params DriveType[] driveTypes)
        {
            foreach (DriveInfo driveInfo in IOUtils.GetReadyDrives(driveTypes))
            {
                if (!HasToIgnoreThisDrive(driveInfo.RootDirectory.FullName))
                {
                    // The root must also exist as a directory before the drive counts as
                    // connected.
                    DirectoryInfoEx directory = new DirectoryInfoEx(
                        driveInfo.RootDirectory.FullName, false);
                    if (directory.Exists)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
