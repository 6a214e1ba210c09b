/*
 * Copies the application's licence file to a folder under the common application data folder,
 * named by the licence or application id. When the licence file is missing, it is copied back from
 * there. Any error is only logged.
 */
using System;
using System.IO;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class BackupOrRestoreLicenseSettingsViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            try
            {
                var licenseFile = DiLandApp.Core.FileSystemEntries.LicenseFile;

                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"DrabeFen\Programs", DiLandApp.Core.SystemSettings.GetLicenseOrApplicationId());
                var safeBackupFile = new DirectoryInfoEx(dir, true).GetChildFile(licenseFile.Name);

                if (licenseFile.Exists)
                {
                    licenseFile.CopyTo(safeBackupFile.FullName, true);
                }
                // This branch can run only when the licence file was missing from the start. If
                // the file existed, the copy above has just refreshed the backup.
                if (safeBackupFile.Exists && !licenseFile.Exists)
                {
                    safeBackupFile.CopyTo(licenseFile.FullName, true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
