/*
 * Opens a password-protected SQL Server Compact file through XPO's provider; database creation and
 * startup maintenance are overridden with empty bodies.
 */
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.Library.DataEngines
{
    public class MSSqlCEDataEngine : SingleFileDataEngine
    {
        private readonly string engineConnectionString;

        private readonly string password;

        public MSSqlCEDataEngine(string fileName, string password)
            : base(fileName)
        {
            this.password = password;
            engineConnectionString = string.Format("Data Source = {0}; Password = {1}", fileName, password);
        }

        /// <summary>
        /// Empty, and it does not call the base, so no creation step runs for this engine.
        /// </summary>
        public override void CreateDatabase()
        {
        }

        public override void ExecuteStartupMaintenance()
        {
        }

        protected override string GetConnectionString()
        {
            // Built afresh on each call from the file name and the stored password.
            return MSSqlCEConnectionProvider.GetConnectionString(FileName, password);
        }
    }
}
