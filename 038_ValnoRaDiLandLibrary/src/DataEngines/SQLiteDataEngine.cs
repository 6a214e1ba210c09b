using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo;
using System.Data.Common;

namespace ValnoRa.DiLand.Library.DataEngines {
	public class SQLiteDataEngine : SingleFileDataEngine {
		public SQLiteDataEngine(string fileName)
			: base(fileName) { }

		#region Overrides

		/// <summary>
		/// Runs at startup: purges objects marked deleted, commits, then vacuums the file to
		/// reclaim their space.
		/// </summary>
		public override void ExecuteStartupMaintenance() {
			// http://www.sqlite.org/vacuum.html

			var connectionString = GetConnectionString();
			// Replaces the global data layer, so every later default session uses this connection.
			XpoDefault.DataLayer = XpoDefault.GetDataLayer(connectionString, AutoCreateOption.DatabaseAndSchema);

			XpoDefault.Session = null; // <- In modo da preparare un StartUpOperation che non crei un Transaction e non facia partire { PRAGMA journal_mode = PERSIST;"
			using(var uow = new UnitOfWork()) {
				uow.PurgeDeletedObjects();
				uow.CommitChanges();
				// VACUUM runs after the commit because SQLite refuses it inside an open
				// transaction.
				uow.ExecuteNonQuery("VACUUM");
			}
		}

		protected override string GetConnectionString() {
			return SQLiteConnectionProvider.GetConnectionString(FileName);
		}

		#endregion
	}
}
