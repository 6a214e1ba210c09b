using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Imports every data file and data folder left in the directory, in name order; folders named
    /// *.tmp are still being written and wait. With deleteImported each is removed once imported.
    /// </summary>
    public class AutoImportDataJob : Job
    {
        private readonly DirectoryInfoEx directory;
        private readonly bool deleteImported;

        public AutoImportDataJob(DirectoryInfoEx directory, bool deleteImported)
        {
            this.directory = directory;
            this.deleteImported = deleteImported;
        }

        protected override void OnExecute()
        {
            foreach (var file in directory.GetFiles("*").OrderBy(x => x.Name))
            {
                new ImportDataJob(file, deleteImported).Execute();
            }

            foreach (var folder in directory.GetDirectories("*").Where(x => x.Extension != ".tmp").OrderBy(x => x.Name))
            {
                new ImportDataJob(folder).Execute();
                if (deleteImported)
                {
                    folder.SafeDelete();
                }
            }
        }
    }
}
