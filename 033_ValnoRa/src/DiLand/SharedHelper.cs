/*
 * Keeps an installation's executables and configuration current. Update executables are found by
 * scanning a directory tree for names made of a configured prefix plus a version. The newest one
 * above the installed version is staged as Update.exe in a freshly emptied working directory, and
 * a ManualUpdate.exe can be promoted the same way. Other routines swap in a pending starter, start
 * a periodic Updater from the app config, persist a per-installation GUID, and refresh the app
 * config from an embedded resource.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections;
using ValnoRa.Common;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand
{
	public sealed class SharedHelper
	{
		private SharedHelper(){}

		public static void UpdateStarterIfNeed(string baseDir)
		{
			string starterNewPath = Path.Combine(baseDir, "ValnoRa.DiLand.Starter.new.exe");

			if (File.Exists(starterNewPath))
			{
				string starterCurrentPath = Path.Combine(baseDir, "ValnoRa.DiLand.Starter.exe");

				// Up to six attempts, each after a half-second pause, so a failed copy or delete
				// is retried; the loop stops after the first attempt that completes both.
				for (int i=0; i < 6; i++)
				{
					try
					{						
						Thread.Sleep(500);
						File.Copy(starterNewPath, starterCurrentPath, true);
						CommonHelper.ForceDeleteFile(starterNewPath);
					}
					catch
					{
						continue;
					}

					break;
				}
			}
		}

		/// <summary>
		/// Returns null, starting nothing, when RemoteVersionUrl is invalid or CheckInterval is
		/// missing, zero or negative (a missing value reads as 0); otherwise the Updater comes back
		/// already started.
		/// </summary>
		public static Updater CreateAndStartUpdater(IniReader appConfig, Version installedVersion, string updateWorkingDir)
		{
			string remoteVersionUrl = appConfig.ReadString("Updates", "RemoteVersionUrl");
			int checkInterval = appConfig.ReadInteger("Updates", "CheckInterval", 0);

			if (CommonHelper.IsValidString(remoteVersionUrl) && checkInterval > 0)
			{																					
				Updater updater = new Updater(installedVersion, remoteVersionUrl, updateWorkingDir);
				updater.CheckInterval = checkInterval;
				updater.Start();

				return updater;
			}

			return null;
		}

		/// <summary>
		/// Recurses through every subdirectory; an exception in one directory is swallowed, ending
		/// the search below it while files already added stay in the list.
		/// </summary>
		private static void AddCandidateUpdateFiles(string directory, string fileNamePattern, ArrayList foundFiles)
		{
			try
			{
				string searchPattern = fileNamePattern + "*.exe";

				foreach (string file in Directory.GetFiles(directory, searchPattern))
				{
					foundFiles.Add(file);
				}

				foreach (string dir in Directory.GetDirectories(directory))
				{
					AddCandidateUpdateFiles(dir, fileNamePattern, foundFiles);
				}
			}
			catch
			{
			}
		}

		public static string GetUpdateFilePath(Version installedVersion, string root, string fileNamePattern)
		{		
			string searchedFilePath = null;

			if (Directory.Exists(root) && CommonHelper.IsValidString(fileNamePattern))
			{
				// Seeding with installedVersion means only strictly newer files are taken, and
				// among equal versions the first one found wins; a null installedVersion accepts
				// the first parsable candidate.
				Version foundVersion = installedVersion;
				ArrayList candidates = new ArrayList();
				
				AddCandidateUpdateFiles(root, fileNamePattern, candidates);				
			
				foreach (string fileName in candidates)
				{
					try
					{
						string fileWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
						// With pattern "Update", the file Update1.2.3.exe yields "1.2.3"; names
						// whose remainder doesn't parse as a Version throw and are skipped.
						string versionPart = fileWithoutExtension.Substring(fileNamePattern.Length, fileWithoutExtension.Length - fileNamePattern.Length);
						Version v = new Version(versionPart);

						if (foundVersion == null || v > foundVersion)
						{
							searchedFilePath = fileName;
							foundVersion = v;
						}
					}
					catch
					{
					}
				}
			}

			return searchedFilePath;
		}

		/// <summary>
		/// Returns true only when a newer update was found under sourceDir and staged; exceptions
		/// from copying, moving or directory handling still propagate after the temp file is
		/// deleted.
		/// </summary>
		public static bool SearchAndImportUpdates(string sourceDir, IniReader appConfig, Version installedVersion, string updateWorkingDir)
		{
			bool anyUpdate = false;
			
			string fileNamePattern = appConfig.ReadString("Updates", "UpdateExeNamePattern");

			if (CommonHelper.IsValidString(fileNamePattern))
			{
				string updateFilePath = GetUpdateFilePath(installedVersion, sourceDir, fileNamePattern);

				if (CommonHelper.IsValidString(updateFilePath))
				{
					string tempFilePath = Path.GetTempFileName();

					try
					{
						// Copying to a temp file first means the working directory is wiped only
						// after the source has been read successfully.
						File.Copy(updateFilePath, tempFilePath, true);
					
						CommonHelper.ForceDeleteDirectory(updateWorkingDir);
						CommonHelper.CreateDirectoryIfNeed(updateWorkingDir);
					
						string finalPath = Path.Combine(updateWorkingDir, "Update.exe");

						File.Move(tempFilePath, finalPath);

						anyUpdate = true;
					}
					finally
					{
						CommonHelper.ForceDeleteFile(tempFilePath);
					}
				}
			}

			return anyUpdate;
		}

		/// <summary>
		/// Overwrites any already staged Update.exe.
		/// </summary>
		public static bool ImportManualUpdate(string updateWorkingDir)
		{
			string manualUpdatePath = Path.Combine(updateWorkingDir, "ManualUpdate.exe");

			if (File.Exists(manualUpdatePath))
			{
				string finalPath = Path.Combine(updateWorkingDir, "Update.exe");

				File.Copy(manualUpdatePath, finalPath, true);
				CommonHelper.ForceDeleteFile(manualUpdatePath);

				return true;
			}

			return false;
		}

		/// <summary>
		/// The GUID is generated and written only when no valid ID is stored, so later calls return
		/// the same value.
		/// </summary>
		public static string GetUniqueId(string baseDir)
		{
			string configPath = Path.Combine(baseDir, "InstallationConfig.ini");
			IniReader installationConfig = new IniReader(configPath);

			string uniqueID = installationConfig.ReadString("Main", "UniqueID");

			if (!CommonHelper.IsValidString(uniqueID))
			{
				uniqueID = Convert.ToString(Guid.NewGuid());
				installationConfig.Write("Main", "UniqueID", uniqueID);
			}

			return uniqueID;
		}

		/// <summary>
		/// The resource name comes from Main/Name, e.g. Name=Foo reads
		/// ValnoRa.DiLand.AppConfigs.Foo.ini. A DiLandException is thrown when Name is absent or no
		/// such resource exists.
		/// </summary>
		public static void ExtractAppConfig(IniReader defaultAppConfig)
		{
			bool validation = true;
			bool extracted = false;

			string appName = defaultAppConfig.ReadString("Main", "Name", null);
			if (appName != null)
			{
				if (validation)
				{
					string resName = "ValnoRa.DiLand.AppConfigs." + appName + ".ini";

					using (Stream stm = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName))
					{
						if (stm != null)
						{						
							string tmpAppCfgPath = Path.ChangeExtension(defaultAppConfig.Filename, ".tmp");

							using (StreamReader streamReader = new StreamReader(stm))
							using (StreamWriter streamWriter = new StreamWriter(tmpAppCfgPath, false))
							{
								streamWriter.Write(streamReader.ReadToEnd());
								extracted = true;
							}

							// The config file is replaced only when the contents differ
							// case-insensitively; otherwise the temp copy is discarded and the
							// file is left untouched.
							if (string.Compare(CommonHelper.GetFileContent(tmpAppCfgPath),
											   CommonHelper.GetFileContent(defaultAppConfig.Filename), true) != 0)
							{								
								CommonHelper.ForceDeleteFile(defaultAppConfig.Filename);
								File.Move(tmpAppCfgPath, defaultAppConfig.Filename);
							}
							else
							{
								CommonHelper.ForceDeleteFile(tmpAppCfgPath);						
							}
						}
					}					
				}
			}

			if (validation && !extracted)
			{	
				throw new DiLandException("Nome non valido in AppConfig.ini.");
			}
		}
	}
}
