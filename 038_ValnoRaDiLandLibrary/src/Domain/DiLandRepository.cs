/*
 * Manages a repository rooted at one folder: it resolves its named subfolders, loads images and
 * fonts from them, and picks the database engine the data layer connects with. The constructor
 * resolves every subfolder once, and the other members read those properties afterward. Images are
 * served through an in-memory cache that LoadAllCache can fill ahead of time from the product and
 * category records. The DalvoVik reader is rebuilt lazily whenever the Lanrenex file it reads
 * changes size. ExternalRepository exposes a second, configurable root, and
 * GetLocalOrExternalDirectory falls back to it when a local folder is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Utils;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.DataEngines;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain {
	/// <summary>
	/// Extends XpoRepository, whose Directory, IsServer and ConnectionSettings members supply the
	/// root folder and the settings used by CreateDataEngine.
	/// </summary>
	public class DiLandRepository : XpoRepository {
		/// <summary>
		/// Keys are the image names passed to GetImage. Entries are never removed, so a cached
		/// bitmap lives as long as this repository.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, System.Windows.Media.Imaging.BitmapSource> cache = new Dictionary<String, System.Windows.Media.Imaging.BitmapSource>();
		/// <summary>
		/// Size of the Lanrenex file when the reader was last built, compared on each DalvoVik
		/// access to detect a change.
		/// </summary>
		private long lanrenexFileLastLength;
		/// <summary>
		/// Built lazily by the DalvoVik property and replaced only when the Lanrenex file's length
		/// changes.
		/// </summary>
		private DalvoVikReader dalvoVik;

		/// <summary>
		/// Each child folder is resolved here in one pass, and the property setters are private, so
		/// these paths stay fixed for the lifetime of the instance.
		/// </summary>
		public DiLandRepository(String directoryFullName, String cacheDirectory) :	base(directoryFullName, cacheDirectory) {
			this.OutputProfilesDirectory = Directory.GetChildDirectory("OutputProfiles");
			this.ColorProfilesDirectory = Directory.GetChildDirectory("ColorProfiles");
			this.EasyPrintDirectory = Directory.GetChildDirectory("EasyPrint");
			this.DalvoVikDirectory = Directory.GetChildDirectory("DalvoVik");
			this.ImagesDirectory = Directory.GetChildDirectory("Resources");
			this.InstallDataDirectory = Directory.GetChildDirectory("InstallData");
			this.FramesDirectory = Directory.GetChildDirectory("Frames");
			this.IDPhotoCardGraphicsDirectory = Directory.GetChildDirectory("IDPhotoCardGraphics");
			this.OrdersDirectory = Directory.GetChildDirectory("Orders");
			this.BurnsDirectory = Directory.GetChildDirectory("Burns");
			this.EventsDirectory = Directory.GetChildDirectory("Events");
			this.PublicDirectory = Directory.GetChildDirectory("PublicDir");
			this.IncomingOrdersDirectory = Directory.GetChildDirectory("IncomingOrders");
			this.TransferOrdersDirectory = Directory.GetChildDirectory("TransferOrders");
			this.ThemesDirectory = Directory.GetChildDirectory("Themes");
			this.TempDirectory = Directory.GetChildDirectory("Temp");
			this.GraphicsDirectory = Directory.GetChildDirectory("Graphics");
			this.BackgroundsDirectory = Directory.GetChildDirectory("Backgrounds");
			this.ForegroundsDirectory = Directory.GetChildDirectory("Foregrounds");
			this.SpecialGraphicsDirectory = Directory.GetChildDirectory("SpecialGraphics");
			this.ClipartsDirectory = Directory.GetChildDirectory("Cliparts");
			this.MasksDirectory = Directory.GetChildDirectory("Masks");
			this.TexturesDirectory = Directory.GetChildDirectory("Textures");
			this.FontsDirectory = Directory.GetChildDirectory("Fonts");
			this.FontsListsDirectory = Directory.GetChildDirectory("FontsLists");
			this.PendingImportDataDirectory = Directory.GetChildDirectory("PendingImportData");
			this.QualanexWholesaleLabDirectory = Directory.GetChildDirectory("SLWholesaleLab");
			this.ExportDataToClientsDirectory = Directory.GetChildDirectory("ExportDataToClients");
			this.StorageDirectory = Directory.GetChildDirectory("Storage");
			this.PendingReceiptsToUploadDirectory = Directory.GetChildDirectory("PendingReceiptsToUpload");
			this.RetailerAssetsDirectory = Directory.GetChildDirectory("RetailerAssets");
			this.SLThemesDirectory = Directory.GetChildDirectory("SLThemes");
		}

		/// <summary>
		/// A process-wide instance. CopyToResourcesAndGetFileName, GetImage and GetImageFileOrNull
		/// read the images folder through it rather than through this instance.
		/// </summary>
		public static DiLandRepository Current { get; set; }

		public DirectoryInfoEx BackgroundsDirectory { get; private set; }
		public DirectoryInfoEx BurnsDirectory { get; private set; }
		public DirectoryInfoEx ClipartsDirectory { get; private set; }
		public DirectoryInfoEx ColorProfilesDirectory { get; private set; }
		public DirectoryInfoEx EasyPrintDirectory { get; private set; }
		public DirectoryInfoEx EventsDirectory { get; private set; }
		public DirectoryInfoEx ExportDataToClientsDirectory { get; private set; }
		public DirectoryInfoEx FontsDirectory { get; private set; }
		public DirectoryInfoEx FontsListsDirectory { get; private set; }
		public DirectoryInfoEx ForegroundsDirectory { get; private set; }
		public DirectoryInfoEx FramesDirectory { get; private set; }
		public DirectoryInfoEx GraphicsDirectory { get; private set; }
		public DirectoryInfoEx IDPhotoCardGraphicsDirectory { get; private set; }
		public DirectoryInfoEx ImagesDirectory { get; private set; }
		public DirectoryInfoEx IncomingOrdersDirectory { get; private set; }
		public DirectoryInfoEx InstallDataDirectory { get; private set; }
		public DirectoryInfoEx MasksDirectory { get; private set; }

		public DalvoVikReader DalvoVik {
			get {
				var fileInfo = FindLanrenexFile();
				// A rebuild happens on first access, or when the file exists and its length
				// differs from the stored one. For example, if the stored length is 4096 and the
				// file now has 5000 bytes, a new reader is created; an edit that leaves the length
				// at 4096 reuses the old reader.
				if (this.dalvoVik == null || (fileInfo.Exists && fileInfo.Length != this.lanrenexFileLastLength)) {
					this.dalvoVik = new DalvoVikReader(this.DalvoVikDirectory.FullName, fileInfo);
					if (fileInfo.Exists) {
						this.lanrenexFileLastLength = fileInfo.Length;
					}
				}
				return this.dalvoVik;
			}
		}
		public DirectoryInfoEx DalvoVikDirectory { get; private set; }
		public DirectoryInfoEx OrdersDirectory { get; private set; }
		public DirectoryInfoEx OutputProfilesDirectory { get; private set; }
		public DirectoryInfoEx PendingImportDataDirectory { get; private set; }
		public DirectoryInfoEx PendingReceiptsToUploadDirectory { get; private set; }
		public DirectoryInfoEx PublicDirectory { get; private set; }
		public DirectoryInfoEx RetailerAssetsDirectory { get; private set; }
		public DirectoryInfoEx QualanexWholesaleLabDirectory { get; private set; }
		public DirectoryInfoEx SLThemesDirectory { get; private set; }
		public DirectoryInfoEx SpecialGraphicsDirectory { get; private set; }
		public DirectoryInfoEx StorageDirectory { get; private set; }
		public DirectoryInfoEx TempDirectory { get; private set; }
		public DirectoryInfoEx TexturesDirectory { get; private set; }
		public DirectoryInfoEx ThemesDirectory { get; private set; }
		public DirectoryInfoEx TransferOrdersDirectory { get; private set; }

		/// <summary>
		/// If a file with a matching name already exists in the images folder (as decided by
		/// GetExistingOrUniqueChildFile), no copy is made. Only the bare file name is returned, so
		/// callers later resolve it through GetImage or GetImageFileOrNull.
		/// </summary>
		public String CopyToResourcesAndGetFileName(FileInfoEx file) {
			var destFile = Current.ImagesDirectory.GetExistingOrUniqueChildFile(file);
			if (!destFile.Exists) {
				file.CopyThroughtTo(destFile.FullName);
			}
			return destFile.Name;
		}

		/// <summary>
		/// Returns null for a missing source file instead of attempting a copy.
		/// </summary>
		public String CopyToResourcesAndGetFileNameOrNull(FileInfoEx file) {
			return (file.Exists) ? CopyToResourcesAndGetFileName(file) : null;
		}

		public FileInfoEx GetExportedDataFile() {
			return this.Directory.GetChildFile("Data.zip");
		}

		/// <summary>
		/// Returns null both when no external directory is configured and when reading the settings
		/// or creating the repository throws; the exception is only logged.
		/// </summary>
		public ExternalRepository GetExternalRepository() {
			try {
				String directory = Settings.GetSettings(null).ExternalRepositoryDirectory;
				if (!String.IsNullOrEmpty(directory)) {
					return new ExternalRepository(directory);
				}
			} catch (System.Exception exception) {
				Logger.Error(exception);
			}
			return null;
		}

		public System.Windows.Media.FontFamily GetFontFamily(String familyName) {
			var fontFamilies = this.GetFontsByProductLibrary(null);
			// Passing null skips the per-library filter, so every known family is searched.
			// Matching compares only the first family name, ignoring case, and falls back to Times
			// New Roman when nothing matches.
			var fontFamily = fontFamilies.FirstOrDefault(x => String.Equals(x.FamilyNames.First().Value, familyName, StringComparison.OrdinalIgnoreCase));
			return fontFamily ?? new System.Windows.Media.FontFamily("Times New Roman");
		}

		/// <summary>
		/// Collects system fonts, the repository Fonts folder and each folder listed by FontHelper.
		/// The result may then be narrowed to the names listed in a per-library text file.
		/// </summary>
		public List<System.Windows.Media.FontFamily> GetFontsByProductLibrary(String productLibrary) {
			List<FontFamily> result = new List<FontFamily>();
			result.AddRange(Fonts.SystemFontFamilies);
			// The trailing backslash makes the Uri point at a folder, so that
			// Fonts.GetFontFamilies enumerates the fonts inside it.
			result.AddRange(Fonts.GetFontFamilies(new Uri(this.FontsDirectory.FullName.EnsureSuffix("\\")).AbsoluteUri));
			foreach (var x in FontHelper.FontsDirectories) {
				result.AddRange(Fonts.GetFontFamilies(new Uri(x.EnsureSuffix("\\")).AbsoluteUri));
			}

			// The filter applies only when a list file named after the library exists. Each of its
			// lines is one family name, matched exactly and with case sensitivity by the HashSet.
			if (productLibrary.HasContent()) {
				var fontsListFile = this.FontsListsDirectory.GetChildFile(productLibrary + ".txt");
				if (fontsListFile.Exists) {
					var filteredFonts = new HashSet<string>(File.ReadAllLines(fontsListFile.FullName));
					result = result.Where(x => filteredFonts.Contains(x.FamilyNames.First().Value)).ToList();
				}
			}
			// Duplicates coming from several sources are removed before the list is sorted by
			// first family name.
			return result.Distinct().OrderBy(x => x.FamilyNames.First().Value).ToList();
		}

		/// <summary>
		/// Returns null for an empty name or a missing file; otherwise the image is loaded from the
		/// images folder and frozen.
		/// </summary>
		public System.Windows.Media.ImageSource GetImage(String name) {
			if (!String.IsNullOrEmpty(name)) {
				System.Windows.Media.Imaging.BitmapSource result;
				if (this.cache.TryGetValue(name, out result)) {
					return result;
				}
				var file = Current.ImagesDirectory.GetChildFile(name);
				if (file.Exists) {
					// PNG files are loaded at full size through GetBitmapImage and are never added
					// to the cache. Other formats are opened resized to at most 1000 by 1000.
					if (String.Equals(file.Extension, ".png", StringComparison.OrdinalIgnoreCase)) {
						result = ImagingUtils.GetBitmapImage(file.FullName, true);
					} else {
						using (var image = ImagingUtils.OpenResizedImage(file.FullName, new Size(1000, 1000))) {
							result = image.BitmapSource;
							if (Win32Utils.GetTotalMemoryInGigaBytes() > 2.5) {
								// anche se l'immagine è grande, 2.5GB o + non devono essere un problema
								this.cache.Add(name, result);
							}
						}
					}
					// Freezing makes the bitmap read-only, so it can be used from threads other
					// than the one that created it.
					if (result.CanFreeze) {
						result.Freeze();
					}
					return result;
				}
			}
			return null;
		}

		// lanrenex e runner hanno bisogno del path delle immagini, quindi non posso solo ritornare la image source
		public FileInfoEx GetImageFileOrNull(String name) {
			var image = Current.ImagesDirectory.GetChildFile(name);
			return image.Exists ? image : null;
		}

		/// <summary>
		/// Order of preference: an existing local folder first. Next, the external folder, if an
		/// external repository is configured and either that folder exists or local priority is
		/// off. Otherwise the local folder.
		/// </summary>
		public DirectoryInfoEx GetLocalOrExternalDirectory(DirectoryInfoEx localRootDir,
																									 Func<ExternalRepository, DirectoryInfoEx> getRemoteRootDir,
																									 String directoryName, Boolean priorityOnLocalDir) {
			var localDir = localRootDir.GetChildDirectory(directoryName, false);
			if (localDir.Exists) {
				return localDir;
			}
			var exRepo = this.GetExternalRepository();
			if (exRepo != null) {
				var extDir = getRemoteRootDir(exRepo).GetChildDirectory(directoryName, false);
				// With priorityOnLocalDir false, the external folder is chosen even when it does
				// not exist yet, and Require is then called on it.
				if (extDir.Exists || !priorityOnLocalDir) {
					extDir.Require();
					return extDir;
				}
			}
			// Reached when no external repository is configured, or when local priority is on and
			// the external folder is missing.
			localDir.Require();
			return localDir;
		}

		public ReadOnlyConnectionSettings GetReadOnlyConnectionSettings() {
			return new ReadOnlyConnectionSettings(this.Directory.GetChildFile("ReadOnlyConnectionSettings.xml").FullName);
		}

		/// <summary>
		/// Restituisce un file temporaneo. Il chiamante deve cancellare il file.
		/// </summary>		
		public FileInfoEx GetTempFile() {
			// Path.GetRandomFileName supplies the name, so repeated calls give distinct names in
			// the Temp folder.
			return this.TempDirectory.GetChildFile(Path.GetRandomFileName());
		}

		/// <summary>
		/// Warms the image cache by requesting each product's and presentation category's icon and
		/// image. Calls whose names are empty or whose files are missing just return null.
		/// </summary>
		public void LoadAllCache() {
			using (var session = new Session()) {
				foreach (var item in DomainHelper.GetAllProducts(session)) {
					this.GetImage(item.Icon);
					this.GetImage(item.Image);
				}
				foreach (var item in new XPCollection<PresentationCategory>(session)) {
					this.GetImage(item.Icon);
					this.GetImage(item.Image);
				}
			}
		}

		public void Purge() {
			// ToList takes a snapshot of the folders, so deleting entries does not disturb the
			// enumeration.
			foreach (var dir in this.IncomingOrdersDirectory.GetDirectories("*").ToList()) {
				if (dir.IsTemporaryDirectory) {
					dir.SafeDelete();
				}
			}
		}

		/// <summary>
		/// Chooses the engine by role and settings: a client gets a remote server engine, a server
		/// with a connection string gets SQL Server, and otherwise a local file database is chosen.
		/// </summary>
		protected override ValnoRa.DiLand.Library.DataEngines.DataEngine CreateDataEngine() {
			FileInfoEx mssqlDataBaseFile, accessDataBaseFile, sqliteDataBaseFile;
			// The restore runs before any engine is created, so the engine opens the restored
			// Database.db.
			if (this.IsServer) {
				this.AutoRestoreDatabase();
				// An explicit DataEngine of SQLITE wins first. After that, SuggestedDataEngine is
				// checked for ACCESS, MSSQLCE and SQLITE in that order, each compared ignoring
				// case.
				if (String.IsNullOrEmpty(this.ConnectionSettings.ConnectionString)) {
					mssqlDataBaseFile = this.Directory.GetChildFile("Database.sdf");
					accessDataBaseFile = this.Directory.GetChildFile("Database.mdb");
					sqliteDataBaseFile = this.Directory.GetChildFile("Database.db");
					if (this.ConnectionSettings.DataEngine.Equals("SQLITE", StringComparison.OrdinalIgnoreCase)) {
						return new SQLiteDataEngine(sqliteDataBaseFile.FullName);
					} else {
						if (this.ConnectionSettings.SuggestedDataEngine.Equals("ACCESS", StringComparison.OrdinalIgnoreCase)) {
							return new AccessDataEngine(accessDataBaseFile.FullName);
						} else {
							if (this.ConnectionSettings.SuggestedDataEngine.Equals("MSSQLCE", StringComparison.OrdinalIgnoreCase)) {
								return new MSSqlCEDataEngine(mssqlDataBaseFile.FullName, String.Empty);
							} else {
								if (this.ConnectionSettings.SuggestedDataEngine.Equals("SQLITE", StringComparison.OrdinalIgnoreCase)) {
									return new SQLiteDataEngine(sqliteDataBaseFile.FullName);
								} else {
									// With no recognised suggestion, an existing Database.sdf
									// keeps SQL Server CE in use.
									if (mssqlDataBaseFile.Exists) {
										return new MSSqlCEDataEngine(mssqlDataBaseFile.FullName, String.Empty);
									} else {
										// The choice is saved, so on the next run the first
										// DataEngine check selects SQLite directly.
										this.ConnectionSettings.DataEngine = "SQLITE";
										this.ConnectionSettings.Save();
										return new SQLiteDataEngine(sqliteDataBaseFile.FullName);
									}
								}
							}
						}
					}
				} else {
					return new MSSqlDataEngine(this.ConnectionSettings.ConnectionString);
				}
			} else {
				var serverUri = this.ConnectionSettings.GetDataStoreUri();
				return new DiLandServerDataEngine(serverUri);
			}
		}

		/// <summary>
		/// A pending Database.db.restore overwrites Database.db and is then deleted, so the restore
		/// happens only once.
		/// </summary>
		private void AutoRestoreDatabase() {
			FileInfoEx resoreDb = this.Directory.GetChildFile("Database.db.restore");
			FileInfoEx db = this.Directory.GetChildFile("Database.db");
			if (resoreDb.Exists) {
				resoreDb.CopyTo(db.FullName, true);
				resoreDb.SafeDelete();
			}
		}

		/// <summary>
		/// Candidates are tried in array order, and the first one that exists is returned.
		/// </summary>
		private FileInfoEx FindLanrenexFile() {
			var files = new[] {
					this.DalvoVikDirectory.GetChildFile("Lanrenex.xml"),
					new FileInfoEx(ResourceProviderUtils.GetFile("Files/DefaultLanrenex.xml"))
				};
			// A local Lanrenex.xml takes precedence over the built-in default.
			return files.FirstOrDefault(x => x.Exists);
		}
	}

	/// <summary>
	/// Exposes the Orders and TransferOrders folders under a configured root, which
	/// GetLocalOrExternalDirectory uses as an alternative to the local ones.
	/// </summary>
	public class ExternalRepository {

		public ExternalRepository(String directoryFullName) {
			var rootDirectory = new DirectoryInfoEx(directoryFullName, true);
			this.OrdersDirectory = rootDirectory.GetChildDirectory("Orders");
			this.TransferOrdersDirectory = rootDirectory.GetChildDirectory("TransferOrders");
		}

		public DirectoryInfoEx OrdersDirectory { get; private set; }
		public DirectoryInfoEx TransferOrdersDirectory { get; private set; }
	}

	public static class TcpChannelUriHelper {
		public const Int32 DefaultPort = 19200;

		public static String GetUri(String host, Int32 port, String serverType) {
			return String.Format("tcp://{0}:{1}/{2}", host, port, serverType);
		}

		public static String GetUri(String host, String serverType) {
			return String.Format("tcp://{0}:{1}/{2}", host, DefaultPort, serverType);
		}
	}
}
