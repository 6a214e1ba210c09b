/*
 * Imports ID photo card graphics when their auto-import folder holds any file or subfolder. The
 * folder's full path goes to an ImportIDPhotoCardGraphicsJob, with category validation on.
 */
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoImportIDPhotoCardGraphicsViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            var directory = DiLandApp.Core.FileSystemEntries.AutoImportIDPhotoCardGraphicsDirectory;
            return directory.GetFiles("*").Count > 0 || directory.GetDirectories("*").Count > 0;
        }

        protected override Job GetJob()
        {
            var validateCategories = true;
            // The target is the default ID photo card graphics presentation category, passed by
            // its Oid.
            int categoryKey = Settings.GetSettings().DefaultIDPhotoCardGraphicsPresentationCategory.Oid;
            return new ImportIDPhotoCardGraphicsJob(DiLandApp.Core.FileSystemEntries.AutoImportIDPhotoCardGraphicsDirectory.FullName,
                categoryKey, validateCategories);
        }

        protected override string GetMessage()
        {
            return "S_Views_AutoImportData_Message";
        }
    }
}
