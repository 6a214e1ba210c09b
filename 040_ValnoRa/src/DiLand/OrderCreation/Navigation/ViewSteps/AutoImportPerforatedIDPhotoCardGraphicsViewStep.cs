/*
 * Imports ID photo card graphics from a directory into a category, both given to the constructor.
 * The step shows when the directory holds at least one file or subfolder. It then runs an
 * ImportIDPhotoCardGraphicsJob over the directory's full path, passing the category key unchanged
 * and turning category validation on.
 */
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoImportPerforatedIDPhotoCardGraphicsViewStep : ExecuteJobViewStep
    {
        private readonly DirectoryInfoEx directory;
        private readonly int categoryKey;

        public AutoImportPerforatedIDPhotoCardGraphicsViewStep(DirectoryInfoEx directory, int categoryKey)
        {
            this.directory = directory;
            this.categoryKey = categoryKey;
        }

        protected override bool Display()
        {
            var filesCount = directory.GetFiles("*").Count;
            var dirsCount = directory.GetDirectories("*").Count;
            return filesCount > 0 || dirsCount > 0;
        }

        protected override Job GetJob()
        {
            var validateCategories = true;
            
            return new ImportIDPhotoCardGraphicsJob(directory.FullName, categoryKey, validateCategories);
        }

        protected override string GetMessage()
        {
            return "S_Views_AutoImportData_Message";
        }
    }
}
