/*
 * Keeps the maxNoOfDays subdirectories whose names sort highest and deletes the rest along with
 * their contents; a missing directory is left alone.
 */
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    public class PurgeLogsJob : Job
    {
        private readonly DirectoryInfoEx directory;
        private readonly int maxNoOfDays;

        public PurgeLogsJob(string directory, int maxNoOfDays)
        {
            this.directory = new DirectoryInfoEx(directory);
            this.maxNoOfDays = maxNoOfDays;
        }

        protected override void OnExecute()
        {
            if (directory.Exists)
            {
            	// The query is never turned into a list, so the sort runs again for each
            	// subdirectory checked against it.
            	var allFileNames = directory.GetDirectories("*").OrderByDescending(x => x.Name).Take(maxNoOfDays).Select(x => x.Name);

                foreach (var logDir in directory.GetDirectories("*"))
                {
                    if (!allFileNames.Contains(logDir.Name))
                        logDir.SafeDelete();
                }
            }
        }
    }
}
