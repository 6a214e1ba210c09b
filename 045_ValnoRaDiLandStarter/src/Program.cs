using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;

namespace ValnoRa.DiLand.Starter
{
	public sealed class Program
	{
		private Program()
		{
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		public static void Main()
		{
			try
			{
				string baseDir = Application.StartupPath;
				string baseDataDir = Path.Combine(baseDir, "Data");
				string updatesDataDir = Path.Combine(baseDataDir, "Updates");
				string updateFile = Path.Combine(updatesDataDir, "Update.exe");
				string updatedFile = Path.Combine(updatesDataDir, "UpdateToRun.exe");
				string lastVersionPath = Path.Combine(updatesDataDir, "LocalVersion.xml");

				// Eseguo l'aggiornamento del software, se necessario
				if (File.Exists(updateFile))
				{
					// Any failure during the update is swallowed so the installed program below
					// still starts.
					try
					{
						// The installer runs from a copy; the original is removed first so a crash
						// or failed check cannot make it run again on the next start.
						File.Copy(updateFile, updatedFile, true);

						// Elimino il file per impedirgli di venire eseguito due volte
						Program.ForceDeleteFile(updateFile);

						// La copia e' corretta
						if (CheckUpdateFileIntegrity(lastVersionPath, updatedFile))
						{
							using (FormUpdating f = new FormUpdating())
							{
								f.Show();
								// Forces the label to paint now, since the blocking calls below
								// leave no time for the message loop.
								f.Refresh();

								PrepareUpdate(baseDir);
								
								// Esecuzione del programma di aggiornamento
								Process updateProcess = Process.Start(updatedFile, "/VERYSILENT /SUPPRESSMSGBOXES");
								updateProcess.WaitForExit();
								// Waits a further second after the installer exits before the
								// program is started.
								System.Threading.Thread.Sleep(1000);
							}
						}
					}
					catch
					{
					}
				}

				// Si cerca il primo eseguibile da lanciare
				{
					string programFile = GetProgramToStartByDirectory(baseDir);
					if (programFile != null)
						StartProgram(programFile);
				}
			}
			catch (Exception ex)
			{
				ShowException(ex);
			}
		}

		private static string GetLastVersionCheck(string path)
		{
			if (File.Exists(path))
			{
				XmlDocument doc = new System.Xml.XmlDocument();
				doc.Load(path);
				XmlNode node = doc.SelectSingleNode("/VersionInfo/LastVersionCheck");
				if (node != null)
					return node.InnerText;
			}
			// A missing file or a missing node both yield an empty string, which disables the
			// check.
			return string.Empty;
		}

		/// <summary>
		/// Returns true when no expected hash is recorded, so the copy then runs unchecked; the
		/// comparison ignores case.
		/// </summary>
		private static bool CheckUpdateFileIntegrity(string lastVersionPath, string updateFile)
		{
			// Legge l'MD5 dei file attesi
			string md5expected = GetLastVersionCheck(lastVersionPath);

			// Il confronto va eseguito solo se e' presente un'informazione per quel sistema operativo
			if (md5expected != null && md5expected.Length > 0)
			{
				string md5computed = GetFileMD5(updateFile);
				return string.Compare(md5expected, md5computed, true) == 0;
			}
			return true;
		}

		private static void PrepareUpdate(string baseDir)
		{
			// Tolgo gli attributi READ-ONLY e SYSTEM
			ApplyFileAttributes(baseDir, FileAttributes.Normal);

			// Mi posizione nella cartella dei documenti e mi cerco tutti i file che si chiamano "DiLand" qualcosa
			// Questo serve per aggiornare le traduzioni e la risorsa dei remote device
			string personalFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// Only the top level of the documents folder is searched.
			string[] dilandFiles = Directory.GetFiles(personalFolder, "DiLand*.*");
			foreach (string path in dilandFiles)
				SetFileNormal(path);
		}

		private static string GetProgramToStartByDirectory(string baseDir)
		{
			ArrayList programNameList = new ArrayList();
			// Order sets priority: Kiosk is started when both exist; null is returned when neither
			// does.
			programNameList.Add("ValnoRa.DiLand.Kiosk.exe");
			programNameList.Add("ValnoRa.DiLand.Studio.exe");

			foreach (string programName in programNameList)
			{
				string path = Path.Combine(baseDir, programName);
				if (File.Exists(path))
					return path;
			}
			return null;
		}
		
		private static void StartProgram(string path)
		{
			// Apro il programma Kiosk, impostando come directory di lavoro quella del programma
			ProcessStartInfo processStartInfo = new ProcessStartInfo(path);
			processStartInfo.WorkingDirectory = Path.GetDirectoryName(path);
			Process.Start(processStartInfo);
		}

		private static string GetFileMD5(string path)
		{
			using (FileStream fs = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
				byte[] hash = provider.ComputeHash(fs);
				StringBuilder sbHash = new StringBuilder();
				// Two uppercase hex digits per byte: a 16-byte hash gives 32 characters.
				foreach (byte b in hash)
					sbHash.Append(string.Format("{0:X2}", b));

				return sbHash.ToString();
			}
		}

		private static void ShowException(Exception ex)
		{
			string strMessage = string.Format("{0}\n\nTipo: {1}\n\nMessaggio: {2}", "Si è verificato un errore durante l'esecuzione del programma.", ex.GetType().Name, ex.Message);
			MessageBox.Show(strMessage, Path.GetFileName(Application.ExecutablePath), MessageBoxButtons.OK, MessageBoxIcon.Stop);
		}
		
		private static void ForceDeleteDirectory(string path)
		{
			if (Directory.Exists(path))
			{
				Program.ApplyFileAttributes(path, FileAttributes.Normal);
				try
				{
					// Cancellazione sincrona con fallimento se ci sono problemi
					Directory.Delete(path, true);
				}
				catch
				{
				}
			}
		}

		public static void ForceDeleteFile(string path)
		{
			if (File.Exists(path))
			{
				// lo prendo e gli tolgo gli attributi
				FileInfo fi = new FileInfo(path);
				// Read-only or system files cannot be deleted until their attributes are reset.
				fi.Attributes = FileAttributes.Normal;
				try
				{
					fi.Delete();
				}
				catch
				{
				}
			}
		}

		private static void ApplyFileAttributes(string path, FileAttributes attrs)
		{
			try
			{
				if (Directory.Exists(path))
				{
					// Applico gli attributi sulla cartella e sui file
					DirectoryInfo di = new DirectoryInfo(path);
					di.Attributes = attrs;
					// Includes subdirectories as well as files; an exception anywhere stops the
					// walk silently, leaving the rest unchanged.
					foreach (FileSystemInfo fsi in di.GetFileSystemInfos())
						fsi.Attributes = attrs;

					// E infine scendo in ricorsione per le sottocartelle
					foreach (DirectoryInfo subdi in di.GetDirectories())
						ApplyFileAttributes(subdi.FullName, attrs);
				}
			}
			catch
			{
			}
		}

		private static void SetFileNormal(string path)
		{
			try
			{
				if (File.Exists(path))
				{
					FileInfo fi = new FileInfo(path);
					fi.Attributes = FileAttributes.Normal;
				}
			}
			catch
			{
			}
		}
	}
}
