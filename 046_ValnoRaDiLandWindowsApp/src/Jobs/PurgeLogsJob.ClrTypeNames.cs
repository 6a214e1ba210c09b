/*
 * Deletes subdirectories of a log directory, keeping the maxNoOfDays subdirectories whose names
 * sort last; a missing directory is left alone.
 */
namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using System;
    using System.Linq;
    using DirectoryInfoEx = ValnoRa.Base.IO.DirectoryInfoEx;

    public class PurgeLogsJob : Job
    {
        #region Constructors

        public PurgeLogsJob(String directory, Int32 maxNoOfDays)
        {
            this.directory = new DirectoryInfoEx(directory, false);
            this.maxNoOfDays = maxNoOfDays;
        }

        #endregion Constructors

        #region Base Class Overrides

        protected override void OnExecute()
        {
            if (this.directory.Exists)
            {
                // The query is not materialised, so each Contains call lists and sorts the
                // subdirectories again. Deleting directories outside the kept set does not change
                // its result, and a limit of 0 or less removes every subdirectory.
                var daysToKeep = this.directory.GetDirectories("*").OrderByDescending(x => x.Name).Take(this.maxNoOfDays).Select(x => x.Name);
                foreach (DirectoryInfoEx dir in this.directory.GetDirectories("*"))
                {
                    if (!daysToKeep.Contains(dir.Name))
                    {
                        dir.SafeDelete();
                    }
                }
            }
        }

        #endregion Base Class Overrides

        #region Fields

        private readonly DirectoryInfoEx directory;
        private readonly Int32 maxNoOfDays;

        #endregion Fields
    }
}
