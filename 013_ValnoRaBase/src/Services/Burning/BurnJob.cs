using ValnoRa.Base.Jobs;

namespace ValnoRa.Base.Services.Burning
{
    /// <summary>
    /// Burns the files and directories added to it on a disc named VolumeName.
    /// </summary>
    public abstract class BurnJob : Job
    {
        protected BurnJob(string volumeName)
        {
            this.VolumeName = volumeName;
        }

        public string VolumeName { get; private set; }

        public abstract void AddFileOrDirectory(string fullPath);
    }
}
