using System;
using System.IO;
using System.Linq;
using System.Net;
using ValnoRa.DiLand.Library.ValnoRaDiLandKioskConfigStorage;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using ValnoRa.Base.Components;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Jobs
{
	/// <summary>
	/// Job per il download di una configurazione dati dallo storage DiLand.
	/// </summary>
	public class DownloadAndImportConfigurationJob : Job
	{
		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="DownloadAndImportConfigurationJob"/>.
		/// </summary>
		/// <param name="downloader">Downloader.</param>
		/// <param name="filesByHashDirectory">Directory che contiene i files ordinati per hash.</param>
		/// <param name="configurationName">Nome della configurazione.</param>
		public DownloadAndImportConfigurationJob(Downloader downloader, DirectoryInfoEx filesByHashDirectory, string configurationName)
		{
			this.downloader = downloader;
			this.filesByHashDirectory = filesByHashDirectory;
			this.configurationName = configurationName;
		}

		protected override void OnExecute()
		{
			using (var tmp = new TemporaryContext())
			{
				var directory = tmp.GetDirectory();

				var client = Utils.DiLandWebServiceUtils.GetStorageServiceClient();
				var configuration = client.GetLastConfiguration(this.configurationName);
				if (configuration == null)
				{
					this.Logger.Info("Configurazione non esistente => esce");
					return;
				}
				// The configuration name plus the server date forms the value passed to the hash
				// registry; a newer configuration changes the date and so triggers a new import.
				var remoteTQAContent = string.Format("{0}{1}",
															this.configurationName,
															configuration.Date);

				var totalFiles = configuration.Files.Count();
				var progressiveFiles = 0;

				// All paths are validated before anything is downloaded or copied, so a single bad
				// hash or directory/file name aborts the whole import rather than leaving a
				// partial copy.
				foreach (var configFile in configuration.Files)
				{
					EnsureInsideDirectory(this.filesByHashDirectory.FullName, configFile.Hash);
					// Null Directory or FileName are treated as empty, matching the root-directory
					// case handled when copying.
					EnsureInsideDirectory(directory.FullName, Path.Combine(configFile.Directory ?? string.Empty, configFile.FileName ?? string.Empty));
				}

				ValnoRa.DiLand.Library.Domain.ObjectHashRegistry.ExecuteAndHash("Configuration:" + this.configurationName,
																			   remoteTQAContent,
																			   () =>
																			   {
																				   // Stays true only if every file was already cached
																				   // or fetched synchronously here; any download queued
																				   // on the downloader makes this run stage nothing.
																				   var downloadDone = true;

																				   //Controllo se ci sono files da downloadare
																				   foreach (var file in configuration.Files)
																				   {
																					   var fileInfo = this.filesByHashDirectory.GetChildFile(file.Hash);
																					   if (!fileInfo.Exists)
																					   {
																						   // Without a downloader files are fetched inline into
																						   // a temp file and then copied into the hash cache,
																						   // so a failed download never leaves a partial file
																						   // under its hash name.
																						   if (this.downloader == null)
																						   {
																							   var tempFile = tmp.GetFile();
																							   using (var webClient = new WebClient())
																							   {
																								   webClient.DownloadFile(file.HttpEndpoint, tempFile.FullName);

																								   tempFile.CopyThroughtTo(fileInfo.FullName);

																								   progressiveFiles++;
																								   // Progress is reported only for inline downloads;
																								   // files already in the cache do not advance the
																								   // count toward totalFiles.
																								   ReportProgress(progressiveFiles, totalFiles);
																							   }
																						   }
																						   else
																						   {
																							   //Avvio il download
																							   this.downloader.Enqueue(new[]
																														   {
																															   new DownloadFile(new Uri(file.HttpEndpoint),
																																				fileInfo.FullName,
																																				() =>
																																				{
																																					//No progress, we will not update progress, but update progress when we finish everything
																																				})
																														   });

																							   // Queued downloads complete later, so the import is
																							   // staged by a later run once the cache holds every
																							   // hash.
																							   downloadDone = false;
																						   }
																					   }
																				   }

																				   //Se ho scaricato tutti i files 
																				   if (downloadDone)
																				   {
																					   //Copio tutti i files nella temp folder
																					   foreach (var configFile in configuration.Files)
																					   {
																						   var destinationDirectory = directory;
																						   if (!string.IsNullOrEmpty(configFile.Directory))
																						   {
																							   destinationDirectory = directory.GetChildDirectory(configFile.Directory);
																						   }

																						   var fileInfo = this.filesByHashDirectory.GetChildFile(configFile.Hash);
																						   fileInfo.CopyThroughtTo(destinationDirectory.GetChildFile(configFile.FileName).FullName);
																					   }

																					   //Rinomino la cartella (non faccio il move per evitare eccezioni di IDataReader aperti se la cartella è troppo grossa)
																					   var destination = Domain.DiLandRepository.Current.PendingImportDataDirectory.GetChildDirectory(directory.GetNameWithChangedExtension(".tmp"));
																					   // Copied under a .tmp name and renamed to .ok only
																					   // when complete, so whatever picks up pending
																					   // imports never sees a half-written folder.
																					   directory.CopyTo(destination.FullName);
																					   destination.Rename(directory.GetNameWithChangedExtension(".ok"));

																					   return true;
																				   }

																				   // Returning false makes the registry treat this
																				   // configuration as not yet handled, so the same date
																				   // is retried next time.
																				   return false;
																			   });
			}
		}

		/// <summary>
		/// Verifica che il percorso relativo resti all'interno della directory base.
		/// </summary>
		private static void EnsureInsideDirectory(string baseFullName, string relativePath)
		{
			// The trailing separator makes the prefix test exact: with base "C:\data\" a path like
			// "C:\database\x" does not match, though it starts with "C:\data".
			var basePath = Path.GetFullPath(baseFullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
			// Rejects rooted values and ".." segments that resolve outside the base directory; the
			// comparison ignores case as Windows paths do.
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidDataException(string.Format("Percorso non valido nella configurazione: {0}", relativePath));
			}
		}

		/// <summary>
		/// Downloader.
		/// </summary>
		private readonly Downloader downloader;

		/// <summary>
		/// Directory che contiene i files ordinati per hash.
		/// </summary>
		private readonly DirectoryInfoEx filesByHashDirectory;

		/// <summary>
		/// Nome della configurazione.
		/// </summary>
		private readonly string configurationName;
	}
}
