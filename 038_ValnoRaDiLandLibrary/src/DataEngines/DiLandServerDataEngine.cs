/*
 * Reaches a data store hosted elsewhere through .NET Remoting at a URI given at construction, and
 * reports that startup operations cannot be run.
 */
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.Library.DataEngines
{
    public class DiLandServerDataEngine : DataEngine
    {
        private readonly string uri;

        public DiLandServerDataEngine(string uri)
        {
            this.uri = uri;
        }

        public override bool CanExecuteStartupOperations()
        {
            return false;
        }

        public override IDataStore GetDataStore()
        {
            // Activator.GetObject only creates a remoting proxy for the URI, so a wrong address
            // shows up when the store is first used, not here.
            return (IDataStore) System.Activator.GetObject(typeof (IDataStore), uri);
        }
    }
}
