/*
 * Connects to a Microsoft SQL Server database with a connection string fixed at construction,
 * either built by XPO from server and database names or passed in whole.
 */
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.Library.DataEngines
{
    public class MSSqlDataEngine : ConnectionProviderDataEngine
    {
        private readonly string connectionString;

        public MSSqlDataEngine(string server, string database)
        {
            connectionString = MSSqlConnectionProvider.GetConnectionString(server, database);
        }

        public MSSqlDataEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public override bool CanExecuteStartupOperations()
        {
            return false;
        }

        /// <summary>
        /// Both constructors end here: the string is returned exactly as stored.
        /// </summary>
        protected override string GetConnectionString()
        {
            return connectionString;
        }
    }
}
