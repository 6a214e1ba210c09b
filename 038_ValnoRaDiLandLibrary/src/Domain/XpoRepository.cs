/*
 * Sets up and maintains the XPO connection for a repository directory. The constructor builds the
 * directory layout and loads connection settings, rewriting them on a server, then asks the
 * derived class for a `DataEngine`. `Connect` installs the global XPO data layer inside a retry
 * loop. On a server it also creates the database, runs maintenance, updates the schema and
 * optionally publishes the data store over TCP remoting. Startup backups go to a "last opened"
 * file, which `ConfirmLastOpenedDatabase` promotes to the "last valid" file used for automatic
 * restore. It should therefore be called only after the database is known to be good.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.DataEngines;

namespace ValnoRa.DiLand.Library.Domain {
	/// <summary>
	/// Classe che rappresenta l'archivio.
	/// </summary>
	public abstract class XpoRepository {
		#region Initialization

        public XpoRepository(string directoryFullName, string cacheDirectoryFullName) {
			Logger = LogManager.GetNullLogger();

			Directory = new DirectoryInfoEx(directoryFullName, true);
            CacheDirectory = new DirectoryInfoEx(cacheDirectoryFullName, true);
			// A path starting with a backslash, such as a network share, marks this instance as a
			// client; any other path is treated as the server. `IsServer` must be set before
			// `GetUpdatedConnectionSettings` runs, because that method depends on it.
			IsServer = !directoryFullName.StartsWith(@"\");

			BackupsDirectory = Directory.GetChildDirectory("Backups");
			LastOpenedDatabaseFile = Directory.GetChildFile("LastOpenedDatabase.bak");
			LastValidDatabaseFile = Directory.GetChildFile("LastValidDatabase.bak");

			ConnectionSettings = GetUpdatedConnectionSettings();

			// `CreateDataEngine` runs inside the base constructor, after directories and settings
			// are assigned. A derived override therefore sees those values, but not fields set by
			// its own constructor.
			dataEngine = CreateDataEngine();
		}

		protected abstract DataEngine CreateDataEngine();

		#endregion

		#region Properties

		private readonly DataEngine dataEngine;

        public DirectoryInfoEx BackupsDirectory { get; private set; }
        public DirectoryInfoEx CacheDirectory { get; private set; }
		public ConnectionSettings ConnectionSettings { get; private set; }

		public bool IsSQLite { get { return dataEngine is ValnoRa.DiLand.Library.DataEngines.SQLiteDataEngine; } }
        public DirectoryInfoEx Directory { get; private set; }
		public bool IsServer { get; private set; }
		public Logger Logger { get; set; }

		private FileInfoEx LastOpenedDatabaseFile { get; set; }
		private FileInfoEx LastValidDatabaseFile { get; set; }

		#endregion

		#region Methods  

		public void Backup(string destinationFileName) {
			dataEngine.Backup(destinationFileName);
		}

		/// <summary>
		/// Does nothing when no startup backup exists. Otherwise the backup becomes the last valid
		/// database and is also copied to `Backups` under a name built from today's date. This
		/// keeps one file per day, with later copies on the same day overwriting earlier ones.
		/// </summary>
		public void ConfirmLastOpenedDatabase() {
			if (LastOpenedDatabaseFile.Exists) {
				LastOpenedDatabaseFile.MoveTo(LastValidDatabaseFile.FullName, true);

                string backupFileName = DateTime.Today.ToString("yyyy-MM-dd") + ".bak";
				LastValidDatabaseFile.CopyTo(BackupsDirectory.GetChildFile(backupFileName).FullName, true);
			}
		}

		/// <summary>
		/// Retry policy: a first failure without maintenance retries with maintenance enabled. A
		/// later failure on a server with backup support and a last valid backup triggers one
		/// restore, applied only if `supportsAutoRestore`, before retrying. Any further failure is
		/// rethrown.
		/// </summary>
		public void Connect(bool executeMaintenance, bool supportsAutoRestore, bool startRemotingServices) {
			bool alreadyRestored = false;

			do {
                try {
					#region SqlServer database creation

					if (IsServer) {
						dataEngine.CreateDatabase();
						if (executeMaintenance && dataEngine.CanExecuteStartupOperations()) {
							dataEngine.ExecuteStartupMaintenance();
							if (dataEngine.SupportsBackupAndRestore) {
								// The backup is taken after maintenance but before the schema
								// update, so it is the file later confirmed or restored.
								dataEngine.Backup(LastOpenedDatabaseFile.FullName);
							}
						}
					}

					#endregion

					#region DataLayer setup

					IDataStore dataStore = dataEngine.GetDataStore();
					XpoDefault.DataLayer = new SimpleDataLayer(dataStore);
					// The default session is cleared so that no session tied to an earlier data
					// layer is kept.
					XpoDefault.Session = null;

					#endregion

					#region Schema adjustments

					if (IsServer) {
						EnsureSchemaUpdate();

						if (startRemotingServices) {
							// Publishes the data store to clients under the name "DataStore" on
							// the configured port, with a timeout of 60000 ms.
							System.Collections.Hashtable properties = new System.Collections.Hashtable();
							properties["port"] = ConnectionSettings.Port;
							properties["timeout"] = 60000;

							ChannelServices.RegisterChannel(new TcpChannel(properties, null, null), false);
							MarshaledDataStore marshaledDataStore = new MarshaledDataStore(dataStore);
							RemotingServices.Marshal(marshaledDataStore, "DataStore");
						}
					}
					else {
						// Clients skip creation and schema work and only verify that the
						// connection works.
						DomainHelper.TestConnection();
					}

					#endregion

					break;
                }
                catch (Exception e) {
                    Logger.Error(e);
					if (!executeMaintenance) {
						executeMaintenance = true;
					}
					else if (IsServer && dataEngine.SupportsBackupAndRestore && !alreadyRestored && LastValidDatabaseFile.Exists) {
						if (supportsAutoRestore) {
							dataEngine.Restore(LastValidDatabaseFile.FullName);
						}
						Logger.Error("Database ripristinato");
						alreadyRestored = true;
					}
					else {
						throw;
					}
				}
			} while (true);
		}

		public void Disconnect() {
			if (XpoDefault.DataLayer != null && XpoDefault.DataLayer.Connection.State != System.Data.ConnectionState.Closed) {
				XpoDefault.DataLayer.Connection.Close();
			}
		}

		public void PurgeDeletedObjects() {
			using (var unitOfWork = new UnitOfWork()) {
				unitOfWork.PurgeDeletedObjects();
			}
		}

		public void Restore(string sourceFileName) {
			dataEngine.Restore(sourceFileName);
		}

		/// <summary>
		/// The first unit of work only lets XPO correct outdated metadata when reading settings
		/// fails with a schema correction exception. The second compares the stored schema version
		/// with the target constant. Each step is committed before the next, and
		/// `UpdateSchemaHelper` receives the old version before it is overwritten. System objects
		/// are created on every start.
		/// </summary>
		private void EnsureSchemaUpdate() {
			// Questo codice serve ad eliminare metadati di versioni precedenti del db
			using (var unitOfWork = new UnitOfWork()) {
				try {
					Settings repository = Settings.GetSettings(unitOfWork);
				}
				catch (SchemaCorrectionNeededException) {
					unitOfWork.UpdateSchema(System.Reflection.Assembly.GetExecutingAssembly()); // Questo dovrebbe bastare per fare sincronizzare tutti i metadati con la nuova versione del db
					unitOfWork.CommitChanges();
				}
			}

			// Questo codice aggiorna lo schema proprio di DiLand
			using (var unitOfWork = new UnitOfWork()) {
				Settings settings = Settings.GetSettings(unitOfWork);
				if (settings.SchemaVersion != 20250319) {
					unitOfWork.UpdateSchema(System.Reflection.Assembly.GetExecutingAssembly());
					unitOfWork.CommitChanges();

					settings.CreateSystemObjects();
					unitOfWork.CommitChanges();

					UpdateSchemaHelper.UpdateSchema(unitOfWork, settings.SchemaVersion);

					settings.SchemaVersion = 20250319;
					unitOfWork.CommitChanges();
				}
				else {
					settings.CreateSystemObjects();
					unitOfWork.CommitChanges();
				}
			}
		}

		/// <summary>
		/// Server-side adjustments: an empty `RepositoryId` gets a new GUID, and `ServerHost` is
		/// replaced by the local IP address when they differ ignoring case. The file is saved only
		/// when something actually changed.
		/// </summary>
		private ConnectionSettings GetUpdatedConnectionSettings() {
			FileInfoEx connectionSettingsFile = Directory.GetChildFile("ConnectionSettings.xml");
            ConnectionSettings result = new ConnectionSettings(connectionSettingsFile.FullName);

			// Adatto le impostazioni in modo tale da poter risolvere i problemi di configurazione più comuni
			if (IsServer) {
				bool changed = false;

				if (string.IsNullOrEmpty(result.RepositoryId)) {
					result.RepositoryId = Convert.ToString(Guid.NewGuid());
					changed = true;
				}

				var ipAddress = NetUtils.GetLocalIpAddress();
				if (!result.ServerHost.Equals(ipAddress, StringComparison.OrdinalIgnoreCase)) {
					result.ServerHost = ipAddress;
					changed = true;
				}

				if (changed) {
					result.Save();
				}
			}

			return result;
		}

		#endregion
	}
}
