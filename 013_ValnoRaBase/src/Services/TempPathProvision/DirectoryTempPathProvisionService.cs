/*
 * A temp-path source that always returns the directory given to its constructor, unchanged and
 * without checking that it exists.
 */
namespace ValnoRa.Base.Services.TempPathProvision
{
    public class DirectoryTempPathProvisionService :
        ITempPathProvisionService
    {
        private readonly string tempPath;

        public DirectoryTempPathProvisionService(string tempPath)
        {
            this.tempPath = tempPath;
        }

        public string GetTempPath()
        {
            return this.tempPath;
        }
    }
}
