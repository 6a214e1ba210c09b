using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Exports KIS data to the auto-export folder, only when the LanleDor is supported.
    /// </summary>
    internal class AutoExportKisDataViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            return DiLandApp.Core.SystemSettings.SupportsLanleDor;
        }

        protected override Job GetJob()
        {
            return new AutoExportKisDataJob(DiLandApp.Core.FileSystemEntries.AutoExportDataDirectory);
        }
    }
}
