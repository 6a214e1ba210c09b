/*
 * Imports single-side photo card themes from their auto-import folder. It reuses
 * ImportQuickBookThemesJob but targets the single-side photo card theme presentation category.
 */
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoImportSingleSidePhotoCardThemesViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
            // The step is skipped outright when any DiLandOutputProfile exists, whatever the
            // folder holds.
            if (DomainHelper.AnyOutputProfile<DiLandOutputProfile>()) return false;

            var directory = DiLandApp.Core.FileSystemEntries.AutoImportSingleSidePhotoCardThemesDirectory;
            return directory.GetFiles("*").Count > 0 || directory.GetDirectories("*").Count > 0;
        }

        protected override Job GetJob()
        {
            var validateCategories = true;
            // Only this category key and the source folder set this import apart from the
            // QuickBook theme import.
            int categoryKey = Settings.GetSettings().SingleSidePhotoCardThemePresentationCategory.Oid;
            return new ImportQuickBookThemesJob(DiLandApp.Core.FileSystemEntries.AutoImportSingleSidePhotoCardThemesDirectory.FullName, 
                categoryKey, validateCategories);
        }

        protected override string GetMessage()
        {
            return "S_Views_AutoImportData_Message";
        }
    }
}
