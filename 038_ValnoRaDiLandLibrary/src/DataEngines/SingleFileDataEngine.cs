using System.Linq;
using System.IO;
using System.Data.SqlClient;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using System.Windows;

namespace ValnoRa.DiLand.Library.DataEngines
{
    /// <summary>
    /// This class represents a data engine that connects to a single database file.
    /// </summary>
    public abstract class SingleFileDataEngine : ConnectionProviderDataEngine
    {
        /// <summary>
        /// The name is stored as given, with no check for null, empty or a missing file.
        /// </summary>
        public SingleFileDataEngine(string fileName)
        {
            FileName = fileName;
        }

        /// <summary>
        /// Gets a flag indicating if the data engine supports backup and restore operations.
        /// </summary>
        public override bool SupportsBackupAndRestore
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the database file name.
        /// </summary>
        protected string FileName
        {
            get;
            private set;
        }

        /// <summary>
        /// Creates a backup of the data engine.
        /// </summary>
        /// <param name="destinationFileName">The file name into which the backup will be written.</param>
        public override void Backup(string destinationFileName)
        {
            // Copies the raw file byte for byte, so any existing file at the destination is
            // replaced. The copy is only consistent if no writes are in progress.
            File.Copy(FileName, destinationFileName, true);
        }

        /// <summary>
        /// Determines whether the data engine startup operation can be run.
        /// </summary>
        /// <returns>Returns true if the startup operation can be run, false otherwise.</returns>
        public override bool CanExecuteStartupOperations()
        {
            // Only the file's presence is checked. Its contents and format are not validated.
            return File.Exists(FileName);
        }

        /// <summary>
        /// Restores data into the data engine.
        /// </summary>
        /// <param name="sourceFileName">The file name from which the backup will be read.</param>
        public override void Restore(string sourceFileName)
        {
            // Overwrites the live database file in place. The source file must exist, and the
            // engine's own file must not be held open or locked, or File.Copy throws. Connections
            // are not closed here.
            File.Copy(sourceFileName, FileName, true);
        }
    }
}
