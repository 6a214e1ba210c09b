/*
 * Deletes files from a directory, keeping only the maxNoOfFiles files whose names sort last.
 */
namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DirectoryInfoEx = ValnoRa.Base.IO.DirectoryInfoEx;
    using FileInfoEx = ValnoRa.Base.IO.FileInfoEx;

    public class PurgeFilesJob : Job
    {
        #region Constructors

        public PurgeFilesJob(String directory, Int32 maxNoOfFiles)
        {
            this.directory = new DirectoryInfoEx(directory, false);
            this.maxNoOfFiles = maxNoOfFiles;
        }

        #endregion Constructors

        #region Base Class Overrides

        protected override void OnExecute()
        {
            // A missing directory is left alone.
            if (this.directory.Exists)
            {
                // Names are sorted in descending order and the first maxNoOfFiles are kept. With
                // files a, b and c and a limit of 2, c and b stay and a is deleted; a limit of 0
                // or less deletes every file.
                List<String> filesToKeep = this.directory.GetFiles("*").OrderByDescending(x => x.Name).Take(this.maxNoOfFiles).Select(x => x.Name).ToList();
                foreach (FileInfoEx file in this.directory.GetFiles("*"))
                {
                    if (!filesToKeep.Contains(file.Name))
                    {
                        file.SafeDelete();
                    }
                }
            }
        }

        #endregion Base Class Overrides

        #region Fields

        private readonly DirectoryInfoEx directory;
        private readonly Int32 maxNoOfFiles;

        #endregion Fields
    }
}
