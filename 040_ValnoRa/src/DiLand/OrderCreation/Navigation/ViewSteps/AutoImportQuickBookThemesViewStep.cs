/*
 * Imports QuickBook themes from their auto-import folder into the default QuickBook theme
 * presentation category, with category validation on.
 */
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoImportQuickBookThemesViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            // If any DiLandOutputProfile exists, the step is skipped before the folder is even
            // read, whatever it holds.
            if (DomainHelper.AnyOutputProfile<DiLandOutputProfile>()) return false;

            var directory = DiLandApp.Core.FileSystemEntries.AutoImportQuickBookThemesDirectory;
            // Files and subfolders both count, so one empty subfolder is enough to show the step.
            return directory.GetFiles("*").Count > 0 || directory.GetDirectories("*").Count > 0;
        }

        protected override Job GetJob()
        {
            var validateCategories = true;
            int categoryKey = Settings.GetSettings().DefaultQuickBookThemePresentationCategory.Oid;
            return new ImportQuickBookThemesJob(DiLandApp.Core.FileSystemEntries.AutoImportQuickBookThemesDirectory.FullName, 
                categoryKey, validateCategories);
        }

        protected override string GetMessage()
        {
            return "S_Views_AutoImportData_Message";
        }
    }
}
