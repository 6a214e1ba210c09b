/*
 * Imports print-with-frame frames when their auto-import folder holds any file or subfolder. The
 * folder's full path goes to an ImportProductFramesExJob, with category validation on.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoImportPrintWithFrameFramesViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            var directory = DiLandApp.Core.FileSystemEntries.AutoImportPrintWithFrameFramesDirectory;
            return directory.GetFiles("*").Count > 0 || directory.GetDirectories("*").Count > 0;
        }

        protected override Job GetJob()
        {
            var validateCategories = true;
            // Frames land in the print-with-frame frames presentation category, passed by its Oid.
            int categoryKey = Settings.GetSettings().PrintWithFrameFramesPresentationCategory.Oid;
            return new ImportProductFramesExJob(DiLandApp.Core.FileSystemEntries.AutoImportPrintWithFrameFramesDirectory.FullName,
                categoryKey, validateCategories);
        }

        protected override string GetMessage()
        {
            return "S_Views_AutoImportData_Message";
        }
    }
}
