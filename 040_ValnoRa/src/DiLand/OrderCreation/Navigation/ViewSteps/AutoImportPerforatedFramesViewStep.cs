/*
 * Imports frames from a directory into a category, both given to the constructor. The step shows
 * only when that directory holds any file or subfolder, and then runs an ImportProductFramesExJob
 * with category validation on.
 */
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoImportPerforatedFramesViewStep : ExecuteJobViewStep
    {
        private readonly DirectoryInfoEx directory;
        private readonly int categoryKey;

        public AutoImportPerforatedFramesViewStep(DirectoryInfoEx directory, int categoryKey)
        {
			this.directory = directory;
            this.categoryKey = categoryKey;
        }

        protected override bool Display()
        {
            // Files and subfolders both count, so a folder that holds only empty subfolders still
            // shows the step.
            var filesCount = directory.GetFiles("*").Count;
            var dirsCount = directory.GetDirectories("*").Count;
            return filesCount > 0 || dirsCount > 0;
        }

		protected override Job GetJob()
		{
            var validateCategories = true;
            
            return new ImportProductFramesExJob(directory.FullName, categoryKey, validateCategories);
		}

        protected override string GetMessage()
		{
			return "S_Views_AutoImportData_Message";
		}
    }
}
