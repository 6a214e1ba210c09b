/*
 * Defines the base contract for a storage back end. A subclass must supply an XPO data store and
 * say whether startup operations may run. Database creation, startup maintenance, backup and
 * restore are optional hooks: the first two do nothing here, and the last two throw
 * NotSupportedException.
 */
using System;
using DevExpress.Xpo.DB;
using ValnoRa.Base.Logging;
using DevExpress.Xpo;
using ValnoRa.Base;
using DevExpress.Xpo.DB.Exceptions;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.DataEngines {
	public abstract class DataEngine {
		public virtual bool SupportsBackupAndRestore {
			get { return false; }
		}
		
		public abstract IDataStore GetDataStore();

		public abstract bool CanExecuteStartupOperations();
		
		public virtual void Backup(string destinationFileName) {
			throw new NotSupportedException();
		}

		public virtual void CreateDatabase() { }

		public virtual void ExecuteStartupMaintenance() { }

		public virtual void Restore(string sourceFileName) {
			throw new NotSupportedException();
		}
	}
}
