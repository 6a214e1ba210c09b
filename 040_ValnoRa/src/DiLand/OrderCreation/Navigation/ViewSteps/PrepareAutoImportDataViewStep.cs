/*
 * Moves a default configuration archive from the application folder into the auto-import folder as
 * DefaultConfig.zip, so it can be picked up for import. The move happens only once per destination
 * and respects the overwrite setting.
 */
using System;
using System.IO;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class PrepareAutoImportDataViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            string defaultConfigurationFileToImport = DiLandApp.Core.SystemSettings.DefaultConfigurationFileToImport;
            // An unset or empty setting means there is no default file, and the step does nothing.
            if (string.IsNullOrEmpty(defaultConfigurationFileToImport)) return;
            FileInfoEx sourceFile = new FileInfoEx(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, defaultConfigurationFileToImport));
            FileInfoEx destinationFile = DiLandApp.Core.FileSystemEntries.AutoImportDataDirectory.GetChildFile(
                "DefaultConfig.zip");

            // A DefaultConfig.zip already in the destination blocks the move. This keeps a pending
            // or earlier archive from being replaced.
            if (sourceFile.Exists && !destinationFile.Exists)
            {
                if (DiLandApp.Core.SystemSettings.ImportDataOverwritesExistingConfiguration)
                {
                    // ReplaceConfiguration is set through the type, so it applies to ImportDataJob
                    // as a whole. It is set before the profile check, even if no file is moved
                    // afterwards.
                    ImportDataJob.ReplaceConfiguration = true;
                }

                using (Session session = new Session())
                {
                    // With overwrite off, the file moves only when there are zero output profiles.
                    // For example, three existing profiles and overwrite off leave the source file
                    // where it is. With overwrite on, the file always moves.
                    if (DomainHelper.GetOutputProfiles(session).Count == 0 || DiLandApp.Core.SystemSettings.ImportDataOverwritesExistingConfiguration)
                    {
                        sourceFile.MoveTo(destinationFile.FullName, true);
                    }
                }
            }
        }
    }
}
