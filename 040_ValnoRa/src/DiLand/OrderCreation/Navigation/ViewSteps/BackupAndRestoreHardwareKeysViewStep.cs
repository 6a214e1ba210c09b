/*
 * Keeps local copies of hardware key licence files and puts them back. OnExecute first copies the
 * licence file from each connected hardware key into HardwareKeysDirectory, naming the copy after
 * the hash of the key's USB serial number. It then scans all ready removable and fixed drives;
 * where a drive's hashed serial matches a stored copy, it writes back a missing licence file and
 * resets the volume label. Each drive has its own try block, so a failing drive only logs an error
 * and the loop goes on.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class BackupAndRestoreHardwareKeysViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            try
            {
                // Backup runs first, so a key connected now has its copy refreshed before the
                // restore pass reads the stored copies.
                BackupConnectedHardwareKeys();

                TryToRestoreHardwareKeys();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void BackupConnectedHardwareKeys()
        {
            Logger.Info("BackupConnectedHardwareKeys");

            foreach (var drive in HardwareKeyUtils.GetHardwareKeys())
            {
                try
                {
                    Logger.Info("Drive", LogParams.Add("Value", drive.Name));

                    var licenseFile = HardwareKeyUtils.GetLicenseFile(drive);
                    if (licenseFile.Exists)
                    {
                        Logger.Info("File di licenza trovato");

                        // The hashed serial is the only link between a key and its copy. The
                        // restore pass hashes the serial the same way to find the copy again.
                        var serialNumber = HardwareKeyUtils.GetUSBSerialNumber(drive).Hash();
                        var backupDir = DiLandApp.Core.FileSystemEntries.HardwareKeysDirectory.GetChildFile(serialNumber);
                        // This overwrites any earlier copy for the same key.
                        licenseFile.CopyTo(backupDir.FullName, true);

                        Logger.Info("Backup eseguito", LogParams.Add("SerialNumber", serialNumber));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        private void TryToRestoreHardwareKeys()
        {
            Logger.Info("TryToRestoreHardwareKeys");

            foreach (var drive in IOUtils.GetReadyDrives(DriveType.Removable, DriveType.Fixed))
            {
                try
                {
                    Logger.Info("Drive", LogParams.Add("Value", drive.Name));

                    /* Non eseguiamo mai l'import dai dischi con più di 60GB */
                    var diskSizeInGigaBytes = IOUtils.GetDiskSpace(drive.RootDirectory.Name, FileSystemLengthUnit.MegaBytes) / 1024;
                    // Example: a drive reporting 65,536 MB gives 64 and is skipped, while one
                    // reporting 16,384 MB gives 16 and is checked.
                    if (diskSizeInGigaBytes > 60)
                    {
                        Logger.Info("Disco troppo grande, non è chiave hardware", LogParams.Add("DiskSpaceInGigaBytes", diskSizeInGigaBytes));
                        continue;
                    }

                    const int timeoutInMilliseconds = 2000;

                    var serialNumberTask = Task.Factory.StartNew(() => 
                    {
                        try
                        {
                            return HardwareKeyUtils.GetUSBSerialNumber(drive).Hash();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Errore in lettura numero di serie", ex);
                            return string.Empty;
                        }
                    });

                    // The wait is capped at two seconds. On timeout the drive is skipped, but the
                    // task itself keeps running.
                    if (!serialNumberTask.Wait(timeoutInMilliseconds))
                    {
                        Logger.Error("Timeout in lettura numero di serie");
                        continue;
                    }

                    var serialNumber = serialNumberTask.Result;
                    Logger.Info("SerialNumber", LogParams.Add("Value", serialNumber));

                    // A read error inside the task returns an empty string, which lands here and
                    // skips the drive.
                    if (serialNumber.IsNullOrEmpty()) continue;

                    var restoreDir = DiLandApp.Core.FileSystemEntries.HardwareKeysDirectory.GetChildFile(serialNumber);
                    if (restoreDir.Exists)
                    {
                        var licenseFile = HardwareKeyUtils.GetLicenseFile(drive);
                        // An existing licence file on the drive is never replaced; only a missing
                        // one is written back.
                        if (!licenseFile.Exists)
                        {
                            restoreDir.CopyTo(licenseFile.FullName, true);

                            Logger.Info("File di licenza ripristinato");
                        }

                        // The labels are compared without regard to case, so a label that differs
                        // only in case is left as it is.
                        if (!string.Equals(drive.VolumeLabel, HardwareKeyUtils.HardwareKeyVolumeName, StringComparison.OrdinalIgnoreCase))
                        {
                            drive.VolumeLabel = HardwareKeyUtils.HardwareKeyVolumeName;

                            Logger.Info("Nome di volume ripristinato");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }
    }
}
