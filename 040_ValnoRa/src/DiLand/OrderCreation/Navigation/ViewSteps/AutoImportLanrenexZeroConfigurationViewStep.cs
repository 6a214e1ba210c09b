/*
 * Imports configuration from a fixed zero\config folder, one time only. The step shows only when
 * the import strategy is Auto, the stored status is still Unverified and the folder exists; the
 * job then reads that same folder.
 */
using System;
using System.IO;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoImportLanrenexZeroConfigurationViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            if (DiLandApp.Core.SystemSettings.ImportLanrenexZeroConfigurationStrategy != ImportLanrenexZeroConfigurationStrategy.Auto)
            {
                return false;
            }

            /* Se la dbz è già stata importata non la si importa più */
            if (Settings.GetSettings().LanrenexZeroConfigurationStatus != LanrenexZeroConfigurationStatus.Unverified) return false;

            var observablePreviewDirectory = GetLanrenexZeroConfigDir();
            return observablePreviewDirectory.Exists;
        }

        protected override Job GetJob()
        {
            var observablePreviewDirectory = GetLanrenexZeroConfigDir();
            return new ImportDataFromLanrenexZeroJob(observablePreviewDirectory.FullName);
        }

        private DirectoryInfoEx GetLanrenexZeroConfigDir()
        {
            // The path is built on the root of the drive that holds the Windows folder: with
            // Windows at C:\Windows this gives C:\zero\config. It is worked out again on every
            // call.
            string dir = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows)), "zero", "config");
            return new DirectoryInfoEx(dir, false);
        }
    }
}
