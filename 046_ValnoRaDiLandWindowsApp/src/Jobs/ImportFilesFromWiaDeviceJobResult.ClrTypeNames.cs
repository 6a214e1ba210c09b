/*
 * Result of the WIA import job, telling whether at least one file was copied from the device
 * during the run.
 */
namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    using ValnoRa.Base.Jobs;
    using System;

    public class ImportFilesFromWiaDeviceJobResult : JobResult
    {
        #region Constructors

        public ImportFilesFromWiaDeviceJobResult(Boolean hasNewFiles)
        {
            this.HasNewFiles = hasNewFiles;
        }

        #endregion Constructors

        #region Properties

        public Boolean HasNewFiles
        {
            get;
            private set;
        }

        #endregion Properties
    }
}
