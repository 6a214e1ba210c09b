/*
 * Unpacks a zip archive into a temporary directory and copies parts of it to two places.
 * Everything under its "Default" folder goes into the current DiLand repository directory. The
 * files of its "AllUsersData" folder go into Data/AllUsersData under the application's base
 * directory. The job reports neither cancellation nor progress.
 */
using System;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using System.IO;

namespace ValnoRa.DiLand.Library.Jobs
{
	public class FullImportDataJob : Job
	{
        private readonly FileInfoEx sourceFile;

		public FullImportDataJob(FileInfoEx sourceFile)
		{
            this.sourceFile = sourceFile;
		}

		#region Implements Job

		#region Properties

		public override Boolean CancellationSupported
		{
			get 
            { 
                return false; 
            }
		}

        public override Boolean ProgressSupported
		{
			get 
            { 
                return false; 
            }
		}

		#endregion

		#region Methods

		protected override void OnExecute()
		{
            // All reads from the unpacked archive happen inside this block, before the temporary
            // context is disposed.
            using (TemporaryContext temporaryContext = new TemporaryContext())
            {
                DirectoryInfoEx temporaryDirectory = temporaryContext.GetDirectory();
                ZipUtils.UnZip(sourceFile.FullName, temporaryDirectory.FullName);

                // elementele default
                DirectoryInfoEx embeddedContext = temporaryDirectory.GetChildDirectory("Default");
                // Subdirectories are copied without an overwrite flag while files overwrite, and
                // an exception here is not caught, so it ends the job.
                foreach (DirectoryInfoEx childDirectory in embeddedContext.GetDirectories("*"))
                    childDirectory.CopyTo(DiLandRepository.Current.Directory.GetChildDirectory(childDirectory.Name).FullName);
                foreach (FileInfoEx childFile in embeddedContext.GetFiles("*"))
                    childFile.CopyTo(DiLandRepository.Current.Directory.GetChildFile(childFile.Name).FullName, true);

                // date pentru toti utilizatorii
                string allUsersDataDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AllUsersData");
                DirectoryInfoEx allUsersDataContext = temporaryDirectory.GetChildDirectory("AllUsersData");
                foreach (var srcFile in Directory.GetFiles(allUsersDataContext.FullName))
                {
                    try
                    {
                        // Each file is copied on its own with overwrite; a failure is logged and
                        // the loop continues with the next file.
                        File.Copy(srcFile, Path.Combine(allUsersDataDirectory, Path.GetFileName(srcFile)),true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
            }
            
		}

		#endregion

		#endregion
	}
}
