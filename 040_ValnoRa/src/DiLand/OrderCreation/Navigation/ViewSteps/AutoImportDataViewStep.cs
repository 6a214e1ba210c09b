/*
 * Runs the general auto-import job whenever the auto-import data folder holds any file or
 * subfolder.
 */
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoImportDataViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            var directory = DiLandApp.Core.FileSystemEntries.AutoImportDataDirectory;
            return directory.GetFiles("*").Count > 0 || directory.GetDirectories("*").Count > 0;
        }

        protected override Job GetJob()
        {
            if (DiLandApp.Core.SystemSettings.ImportDataOverwritesExistingConfiguration)
            {
                // This is a static flag on ImportDataJob, so it is set before the job is built;
                // this step only ever turns it on, never off.
                ImportDataJob.ReplaceConfiguration = true;
            }

            return new AutoImportDataJob(DiLandApp.Core.FileSystemEntries.AutoImportDataDirectory, true);
        }

        protected override string GetMessage()
        {
            return "S_Views_AutoImportData_Message";
        }
    }
}
