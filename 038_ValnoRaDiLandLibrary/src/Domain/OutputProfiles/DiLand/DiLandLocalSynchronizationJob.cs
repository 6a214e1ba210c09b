/*
 * Synchronizes a local folder with a remote DiLand server reached over a remoting TCP channel.
 * Each run first uploads pending local orders, then brings down the server's exported data archive
 * and any public files that are missing locally. Before uploading, order JPEGs are recompressed,
 * and Upload.ini records which ones are done so a rerun can skip them. A partial run ends early
 * when the server's last synchronization key is already in a static set shared by all instances in
 * the process. CheckConnection is called between remote steps so that cancellation or a lost host
 * stops the job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceModel;
using System.Runtime.Remoting;
using Org.Mentalis.Files;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;

using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Components;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand
{
	/// <summary>
	/// Local synchronization job for a DiLand output profile; the base class decides between full
	/// and partial synchronization.
	/// </summary>
	public class DiLandLocalSynchronizationJob: LocalSynchronizationJob
	{
		private readonly DiLandOutputProfile outputProfile;
		/// <summary>
		/// When true, a missing or unreachable host at the start throws with a resource key;
		/// otherwise Synchronize just returns false. Later connection losses throw either way.
		/// </summary>
		private readonly bool throwsExceptions;

		// questo hash set viene usato per evitare di ripetere la chiamata GetExportedData* più volte nella stessa sessione
		private static HashSet<Guid> lastSynchronizationKeys = new HashSet<Guid>();

		public DiLandLocalSynchronizationJob(DiLandOutputProfile outputProfile, bool fullSynchronization, bool throwsExceptions) : base(fullSynchronization)
		{
			this.outputProfile = outputProfile;
			this.throwsExceptions = throwsExceptions;
		}

		public override bool ProgressSupported
		{
			get { return true; }
		}

		/// <summary>
		/// Returns true when anything new was written locally. Orders are uploaded before the
		/// partial-sync key check, so even a skipped partial run still sends pending orders.
		/// </summary>
		protected override bool Synchronize(bool fullSynchronization)
		{
			bool hasNewFiles = false;

			if (String.IsNullOrEmpty(outputProfile.Host))
			{
				Logger.Info("Host non impostato => esce");
				if (throwsExceptions) throw new ApplicationException("S_Config_OutputProfiles_DiLand_Host_Unset");
				return false;
			}

			if (!outputProfile.IsConnectionAvailable())
			{
				Logger.Info("L'host non risponde => esce");
				if (throwsExceptions) throw new ApplicationException("S_Config_OutputProfiles_DiLand_Host_Unavailable");
				return false;
			}

			string serverUri = TcpChannelUriHelper.GetUri(outputProfile.Host, outputProfile.Port, "AppServer");
			IDiLandServer server = (IDiLandServer)Activator.GetObject(typeof(IDiLandServer), serverUri);

			bool serverCanSynchronize = server.CanSynchronize();
			if (serverCanSynchronize)
			{
				PutPendingOrdersToServer(server);
			}

			// CheckConnection stops the run if the job was cancelled or the host stopped answering
			// during the order upload.
			CheckConnection();

			string directoryToPath = outputProfile.LocalDirectory.FullName;


			if (!fullSynchronization)
			{
				Guid lastKey = server.GetLastSynchronizationKey();
				// The key set is static, so a key recorded by one instance also skips partial runs
				// of every later instance in the same process.
				if (lastSynchronizationKeys.Contains(lastKey))
				{
					Logger.Info("Sincronizzazione parziale non necessaria");
					return hasNewFiles;
				}
				else
				{
					Logger.Info("Esegue sincronizzazione completa");
					lastSynchronizationKeys.Add(lastKey);
				}
			}

			// Data.zip is downloaded only when the server can synchronize and the
			// GetExportedDataIndex probe fails with a RemotingException; a successful probe skips
			// this block.
			if (serverCanSynchronize && !TryImportDataFolder(server, ref hasNewFiles))
			{
				CheckConnection();
				var exportedDataHash = server.GetExportedDataHash();
				if (exportedDataHash != null)
				{
					var hashFile = outputProfile.LocalDirectory.GetChildFile("DataHash.ini");
					var hashReader = new IniReader(hashFile.FullName);
					var dataFile = outputProfile.LocalDirectory.GetChildFile("Data.zip");
					var savedHash = hashReader.ReadString("General", "LastHash", String.Empty);
					// The archive is downloaded again when it is missing locally or when the
					// server hash differs, ignoring case, from the LastHash saved in DataHash.ini.
					if (!dataFile.Exists || !savedHash.Equals(exportedDataHash, StringComparison.OrdinalIgnoreCase))
					{
						var exportedData = server.GetExportedDataFile();

						// The lock on the type makes the delete, write and hash update one step
						// across all instances in the process.
						lock (typeof(DiLandLocalSynchronizationJob))
						{
							dataFile.SafeDelete();
							File.WriteAllBytes(dataFile.FullName, exportedData);

							// The stored value is the hash of the file just written, and the next
							// run compares it with the server's hash.
							hashReader.Write("General", "LastHash", dataFile.Hash());

							hasNewFiles = true;
						}
					}
				}
			}
			CheckConnection();

			var files = server.GetPublicFiles();
			foreach (var publicFile in files)
			{
				CheckConnection();

				var publicKey = publicFile.VirtualPath;
				// GetFullPath resolves segments such as "..", so a virtual path that climbs out of
				// the local directory becomes visible to the check below.
				var localFilePath = Path.GetFullPath(Path.Combine(directoryToPath, publicKey));
				if (!IsInsideDirectory(directoryToPath, localFilePath))
				{
					Logger.Error("Percorso file non valido", LogParams.Add("File", publicKey));
					continue;
				}
				var localFile = new FileInfoEx(localFilePath);
				// Only files that are missing locally and not temporary are fetched; existing
				// files are never refreshed.
				if (!localFile.Exists && !localFile.IsTemporary)
				{
					var fileContent = server.GetPublicFile(publicKey);

					try
					{
						if (fileContent != null)
						{
							hasNewFiles = true;
							localFile.Parent.Require();
							// The content goes to a temporary sibling and is then moved onto the
							// final name, so a partly written file never sits under the real path.
							var localTemporaryFile = localFile.GetTemporary(true);
							File.WriteAllBytes(localTemporaryFile.FullName, fileContent);
							localTemporaryFile.MoveTo(localFile.FullName, true);
							Logger.Info("File copiato", LogParams.Add("File", publicKey));
						}
						else
						{
							Logger.Error("File nullo", LogParams.Add("File", publicKey));
						}
					}
					catch (Exception ex)
					{
						Logger.Error("File in errore", LogParams.Add("File", publicKey), ex);
					}
				}
			}

			return hasNewFiles;
		}

		/// <summary>
		/// The trailing separator stops sibling prefixes from matching: with base C:\Data,
		/// C:\DataOld\a.jpg fails the check but C:\Data\a.jpg passes.
		/// </summary>
		private static bool IsInsideDirectory(string baseDirectory, string fullPath)
		{
			string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// CheckStatus(true) runs first so a cancellation wins over the reachability test.
		/// </summary>
		private void CheckConnection()
		{
			CheckStatus(true);
			if (!outputProfile.IsConnectionAvailable())
			{
				throw new ApplicationException("S_Config_OutputProfiles_DiLand_Host_Unavailable");
			}
		}

		/// <summary>
		/// Each order subfolder is compressed, uploaded, confirmed and then deleted locally. A
		/// failure in one order is logged and the next order is tried; cancellation is rethrown and
		/// ends the loop.
		/// </summary>
		private void PutPendingOrdersToServer(IDiLandServer server)
		{
			var pendingOrders = outputProfile.OrdersDirectory;

			// The progress total adds the two counts because each JPEG reports progress twice,
			// once when compressed and once when sent.
			int totalProgress = pendingOrders.CountFiles(true) + pendingOrders.CountFiles(true, "*.jpg");
			int currentProgress = 0;

			foreach (var orderDir in pendingOrders.GetDirectories("*"))
			{
				CheckConnection();

				try
				{
					if (orderDir.IsTemporaryDirectory) continue;

					var uploadIni = new IniReader(orderDir.GetChildFile("Upload.ini").FullName);

					var orderStartTime = DateTime.Now;
					Logger.Info("Inizio invio ordine", LogParams.Add("Directory", orderDir.Name));

					// compressione speciale
					using (var temporaryContext = new TemporaryContext())
					{
						var start = DateTime.Now;
						var jpgFiles = orderDir.GetFiles("*").Where(x => String.Equals(x.Extension, ".jpg", StringComparison.OrdinalIgnoreCase)).ToList();
						foreach (var file in jpgFiles)
						{
							try
							{
								CheckStatus(true);

								// The [C] section of Upload.ini marks files that are already
								// compressed, so a retried order does not compress them again.
								bool alreadyCompressed = uploadIni.ReadBoolean("C", file.Name, false);
								if (alreadyCompressed)
									continue; // il file è già compresso

								ReportProgress(++currentProgress, totalProgress);

								// Files under 20 KB have already counted toward progress, but they
								// are not marked in Upload.ini, so they are checked again on every
								// retry.
								if (file.GetLength(FileSystemLengthUnit.Kilobyte) < 20)
									continue; // troppo piccolo per valere la pena di comprimere

								// A file with a .jpg extension but no JPEG header is first
								// rewritten in place as a real JPEG at quality 85, so the external
								// tool gets a JPEG.
								if (!ImagingUtils.ContainsJpegHeader(file.FullName))
								{
									using (var img = ImagingUtils.OpenImage(file.FullName))
									{
										img.Save(file.FullName, ImageFileFormat.Jpeg, 85);
									}
								}

								var size = ImagingUtils.GetImageSizeInPixel(file.FullName);

								// The external tool gets the image's own pixel size, so the output
								// keeps its dimensions and is only re-encoded at quality 85.
								XElement xCommand = new XElement("Command");
								FileInfoEx compressedFile = temporaryContext.GetFile(null).GetFileWithChangedExtension(".jpg");
								xCommand.SetAttributeValue("Input", file.FullName);
								xCommand.SetAttributeValue("Output", compressedFile.FullName);
								xCommand.SetAttributeValue("Width", Convert.ToInt32(size.Width));
								xCommand.SetAttributeValue("Height", Convert.ToInt32(size.Height));
								xCommand.SetAttributeValue("AutoRotate", false);
								xCommand.SetAttributeValue("Quality", 85);
								CommonUtils.RunGraphicsMillTool(xCommand);

								if (compressedFile.Exists)
								{
									compressedFile.CopyTo(file.FullName, true);
								}

								// The file is marked as compressed even when the tool produced no
								// output and the original was kept.
								uploadIni.Write("C", file.Name, true);
							}
							catch (Exception ex)
							{
								Logger.Error("Errore su compressione speciale", LogParams.Add("Directory", orderDir.Name).And("File", file.FullName), ex);
							}
						}

						var compressionTime = DateTime.Now - start;
						Logger.Info("Fine compressione", LogParams.Add("Durata", compressionTime));


						// invio
						DateTime uploadStartTime = DateTime.Now;

						List<string> transferredOrderFiles = new List<string>();

						if (server.Supports("GetTransferredOrderFiles"))
						{
							// Names are lower-cased on both sides so files already received by the
							// server are skipped without regard to case, which lets an interrupted
							// order resume.
							transferredOrderFiles = server.GetTransferredOrderFiles(orderDir.Name).Select(x => x.ToLowerInvariant()).ToList();
							Logger.Info("GetTransferredOrderFiles OK", LogParams.Add("Count", transferredOrderFiles.Count));
						}

						var orderFiles = orderDir.GetFiles("*").Where(x => !transferredOrderFiles.Contains(x.Name.ToLowerInvariant())).ToList();

						foreach (var file in orderFiles)
						{
							// The tag becomes the parallelism of the file's group: a 500 KB image
							// gets 1 and is sent alone, while a 4 KB file gets 2 and is sent two
							// at a time.
							file.Tag = file.GetLength(FileSystemLengthUnit.Kilobyte) > 9 ? 1 : 2;
						}
						foreach (var filesGroup in orderFiles.GroupBy(x => (int)x.Tag))
						{
							var maxDegreeOfParallelism = filesGroup.Key;
							Logger.Info("Group", LogParams.Add("MaxDegreeOfParallelism", maxDegreeOfParallelism));
							var parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = maxDegreeOfParallelism };
							Parallel.ForEach(filesGroup, parallelOptions, file =>
							{
								CheckStatus(true);
								DateTime putFileStartTime = DateTime.Now;
								server.PutOrderFile(orderDir.Name, file.Name, File.ReadAllBytes(file.FullName));
								TimeSpan transferTime = DateTime.Now - putFileStartTime;

								Logger.Info("File inviato", LogParams.Add("File", file.Name).And("Duration", transferTime).And("Length", file.GetLength(FileSystemLengthUnit.Kilobyte)));
								ReportProgress(++currentProgress, totalProgress);
							});
						}

						TimeSpan uploadTime = DateTime.Now - uploadStartTime;
						Logger.Info("Fine upload", LogParams.Add("Durata", uploadTime));
					}

					// Confirmation comes only after every file is sent, and the local folder is
					// deleted only after confirmation; an exception before that point leaves the
					// folder for the next run.
					server.ConfirmOrder(orderDir.Name);

					Logger.Info("Ordine confermato", LogParams.Add("Directory", orderDir.Name));

					orderDir.SafeDelete();

					Logger.Info("Cartella locale eliminata", LogParams.Add("Directory", orderDir.Name));

					var orderTime = DateTime.Now - orderStartTime;
					Logger.Info("Fine ordine", LogParams.Add("Durata", orderTime));
				}
				catch (JobCancelledException)
				{
					throw;
				}
				catch (Exception ex)
				{
					Logger.Error("Errore su invio ordine", LogParams.Add("Directory", orderDir.Name), ex);
				}
			}
		}

		/// <summary>
		/// This only probes GetExportedDataIndex and returns false on a RemotingException; any
		/// other exception propagates to the caller.
		/// </summary>
		private bool TryImportDataFolder(IDiLandServer server, ref bool hasNewFiles)
		{
			try
			{
				server.GetExportedDataIndex();
			}
			catch (RemotingException ex)
			{
				Logger.Error(ex);
				return false;
			}
			return true;
        }
	}
}
