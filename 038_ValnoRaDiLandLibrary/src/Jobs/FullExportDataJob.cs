/*
 * Produces a single zip backup of the current DiLand repository. It first assembles a staging tree
 * in a temporary directory: most repository subfolders and the database go under Default, an
 * optional Version.txt holds supplied properties, and AllUsersData holds the application's shared
 * data files. That tree is then zipped into the output file. The job reports neither progress nor
 * cancellation support.
 */
using System;
using System.IO;
using System.Linq;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class FullExportDataJob : ValnoRa.Base.Jobs.Job
    {
        private readonly FileInfoEx fileOut;
        private readonly Props additionalProps;

        /// <summary>
        /// Delegates with null extra properties, so no Version.txt is written.
        /// </summary>
        public FullExportDataJob(FileInfoEx fileOut)
            : this(fileOut, null)
        {
            this.fileOut = fileOut;
        }

        public FullExportDataJob(FileInfoEx fileOut, Props additionalProps)
        {
            this.fileOut = fileOut;
            this.additionalProps = additionalProps;
        }

        public override bool CancellationSupported
        {
            get { return false; }
        }

        public override bool ProgressSupported
        {
            get { return false; }
        }

        protected override void OnExecute()
        {
            // These repository folders are left out of the backup; the names are compared
            // case-sensitively.
            var excludedDirectories = new[] {
                "Orders",
                "Backups",
                "Burns",
                "TransferOrders",
                "IncomingOrders",
            };

            using (var temporaryContext = new TemporaryContext())
            {
                var tempDir = temporaryContext.GetDirectory();
                var tempDefaultDir = tempDir.GetChildDirectory("Default");

                foreach (var dir in DiLandRepository.Current.Directory.GetDirectories("*"))
                {
                    if (!excludedDirectories.Contains(dir.Name))
                    {
                        // Each remaining top-level folder is copied under Default with its name
                        // unchanged.
                        dir.CopyTo(tempDefaultDir.GetChildDirectory(dir.Name).FullName);
                    }
                }

                // The database is stored as Database.db.restore rather than under its live name.
                DiLandRepository.Current.Directory.GetChildFile("Database.db").CopyTo(tempDefaultDir.GetChildFile("Database.db.restore").FullName, true);

                if (additionalProps != null)
                {
                    var file = tempDir.GetChildFile("Version.txt");
                    additionalProps.Save(file.FullName);
                }

                var allUsersDataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AllUsersData");

                var tempAllUsersDataDir = tempDir.GetChildDirectory("AllUsersData");

                // Only the top-level files of Data\AllUsersData next to the application are
                // copied; subfolders are not.
                foreach(var allUsersDataFile in Directory.GetFiles(allUsersDataDir))
                {
                    File.Copy(allUsersDataFile, tempAllUsersDataDir.GetChildFile(Path.GetFileName(allUsersDataFile)).FullName, true);
                }

                // Zips the contents of the staging directory, not the directory itself, so
                // Default, AllUsersData and Version.txt sit at the archive root.
                ZipUtils.ZipDirectoryContent(fileOut.FullName, tempDir.FullName, 1);
            }
        }
    }
}
