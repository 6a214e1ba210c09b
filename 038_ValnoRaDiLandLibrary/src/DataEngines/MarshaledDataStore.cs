/*
 * Wraps a data store in a logger that writes to TextWriter.Null, so nothing is logged, and returns
 * a null lease so .NET Remoting never expires it.
 */
using System.IO;
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.Library.DataEngines
{
    internal class MarshaledDataStore : DataStoreLogger
    {
        public MarshaledDataStore(IDataStore nestedProvider)
            : base(nestedProvider, TextWriter.Null)
        {
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
