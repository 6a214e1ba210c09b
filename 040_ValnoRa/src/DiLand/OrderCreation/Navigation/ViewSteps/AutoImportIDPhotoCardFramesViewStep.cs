/*
 * Imports ID photo card frames when their auto-import folder holds any file or subfolder. It
 * builds an ImportProductFramesExJob over that folder's full path, with category validation on.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoImportIDPhotoCardFramesViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            var directory = DiLandApp.Core.FileSystemEntries.AutoImportIDPhotoCardFramesDirectory;
            return directory.GetFiles("*").Count > 0 || directory.GetDirectories("*").Count > 0;
        }

        protected override Job GetJob()
        {
            var validateCategories = true;
            // Imported frames go into the default ID photo card frames presentation category,
            // passed by its Oid.
            int categoryKey = Settings.GetSettings().DefaultIDPhotoCardFramesPresentationCategory.Oid;
            return new ImportProductFramesExJob(DiLandApp.Core.FileSystemEntries.AutoImportIDPhotoCardFramesDirectory.FullName,
                categoryKey, validateCategories);
        }

        protected override string GetMessage()
        {
            return "S_Views_AutoImportData_Message";
        }
    }
}
