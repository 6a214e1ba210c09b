/*
 * Supplies a data store by passing the connection string a subclass returns to XPO, which creates
 * the database and schema if they are missing.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.Library.DataEngines {
	public abstract class ConnectionProviderDataEngine : DataEngine {
		protected abstract string GetConnectionString();

		public override IDataStore GetDataStore() {
			return XpoDefault.GetConnectionProvider(GetConnectionString(), AutoCreateOption.DatabaseAndSchema);
		}
	}
}
