/*
 * Keeps the maxNoOfFiles files whose names sort highest and deletes every other file in the
 * directory; a missing directory is left alone. With files a, b and c and a limit of 2, only a is
 * deleted; a limit of 0 deletes them all.
 */
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    public class PurgeFilesJob : Job
    {
        private readonly DirectoryInfoEx directory;
        private readonly int maxNoOfFiles;

        public PurgeFilesJob(string directory, int maxNoOfFiles)
        {
            this.directory = new DirectoryInfoEx(directory);
            this.maxNoOfFiles = maxNoOfFiles;
        }

        protected override void OnExecute()
        {
            if (directory.Exists)
            {
            	var names = directory.GetFiles("*").OrderByDescending(x => x.Name).Take(maxNoOfFiles).Select(x => x.Name).ToList();
                foreach (var file in directory.GetFiles("*"))
                    if(!names.Contains(file.Name))
                        file.SafeDelete();
            }
        }
    }
}
