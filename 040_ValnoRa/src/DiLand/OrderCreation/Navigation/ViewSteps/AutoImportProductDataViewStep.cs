/*
 * Imports product data when the auto-import product data folder holds any file or subfolder. Its
 * full path goes to an ImportProductDataJob with category validation on; unlike the frame and
 * theme imports, no presentation category key is passed.
 */
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AutoImportProductDataViewStep : ExecuteJobViewStep
    {
        protected override bool Display()
        {
			var directory = DiLandApp.Core.FileSystemEntries.AutoImportProductDataDirectory;
            return directory.GetFiles("*").Count > 0 || directory.GetDirectories("*").Count > 0;
        }

		protected override Job GetJob()
		{
            var validateCategories = true;

			var productsDirectory = DiLandApp.Core.FileSystemEntries.AutoImportProductDataDirectory;
            
            return new ImportProductDataJob(productsDirectory.FullName, validateCategories);
		}

        protected override string GetMessage()
		{
			return "S_Views_AutoImportData_Message";
		}
    }
}
