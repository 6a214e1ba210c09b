/*
 * Fetches a digital-signage XML payload from a SOAP configuration service, makes sure every file
 * it references exists in a local folder of files named by hash, and stages a pending import once
 * they all do. OnExecute checks connectivity, downloads the content, checks every FileName
 * attribute as a path inside the hash folder, and queues downloads for missing files through the
 * shared downloader. Only on a run where no file was missing does it build a folder with the files
 * and Data.txt under the pending-import directory. It then runs that build through
 * ObjectHashRegistry, keyed by a fixed name and the hash of the content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Xml.Linq;
using ValnoRa.DiLand.Library.ValnoRaDiLandKioskConfig;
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
	/// Job per l'import del server digital signage.
	/// </summary>
	public class ImportServerDigitalSignageJob : Job
	{
		/// <summary>
		/// Inizializza una nuova istanza della classe <see cref="ImportServerDigitalSignageJob"/> .
		/// </summary>
		/// <param name="downloader">Downloader.</param>
		/// <param name="filesByHashDirectory">Directory che contiene i files ordinati per hash.</param>
		/// <param name="applicationId">Application id per il configurationService su DiLand.</param>
		/// <param name="customerKey">Customer key per il configurationService su DiLand.</param>
		/// <param name="groupKey">Group key per il configurationService su DiLand.</param>
		public ImportServerDigitalSignageJob(Downloader downloader, DirectoryInfoEx filesByHashDirectory, string applicationId, string customerKey, string groupKey)
		{
			this.downloader = downloader;
			this.filesByHashDirectory = filesByHashDirectory;
			this.applicationId = applicationId;
			this.customerKey = customerKey;
			this.groupKey = groupKey;
		}

		public override bool CancellationSupported
		{
			get
			{
				return false;
			}
		}

		public override bool ProgressSupported
		{
			get
			{
				return false;
			}
		}

		protected override void OnExecute()
		{
			if (!NetUtils.CheckForInternetConnection())
			{
				this.Logger.Info("Nessuna connessione a Internet => esce");
				return;
			}

			var serviceClient = GetServiceClient();
			var dataFileContent = serviceClient.GetConfiguration(this.applicationId, this.customerKey, this.groupKey);
			if (string.IsNullOrEmpty(dataFileContent))
			{
				this.Logger.Info("Nessun contenuto => esce");
				return;
			}

			this.Logger.Info("Contenuto scaricato", Base.Logging.LogParams.Add("DataFileContent", dataFileContent));

			var element = XElement.Parse(dataFileContent);

			//Controllo se ci sono files da downloadare
			var downloadDone = true;
			// Every name is checked before any download is queued, so one name that leaves the
			// folder throws InvalidDataException and nothing is enqueued.
			foreach (var hash in GetHashes(element))
			{
				EnsureInsideDirectory(this.filesByHashDirectory.FullName, hash);
			}
			foreach (var hash in GetHashes(element))
			{
				var fileInfo = this.filesByHashDirectory.GetChildFile(hash);
				if (!fileInfo.Exists)
				{
					// Any missing file clears downloadDone, even when the service returns no
					// endpoint for it, so staging waits for a run where every file is already on
					// disk.
					downloadDone = false;
					var httpEndpoint = serviceClient.GetDigitalSignageHttpEndpoint(this.applicationId, this.customerKey, this.groupKey, hash);
					if (!string.IsNullOrEmpty(httpEndpoint))
					{
						//Avvio il download
						this.downloader.Enqueue(new[]
													{
														new DownloadFile(new Uri(httpEndpoint),
																		fileInfo.FullName,
																		() =>
																		{

																		})
													});
					}
				}
			}

			lock (this.finalizeAllFilesSyncObject)
			{
				if (downloadDone)
				{
					var destinationDir = Domain.DiLandRepository.Current.PendingImportDataDirectory.GetChildDirectory("ServerDigitalSignage", false);
					// If a ServerDigitalSignage folder is already in the pending-import directory,
					// this run stages nothing.
					if (!destinationDir.Exists)
					{
						Func<bool> addPendingImports = () =>
							{
								// The content is written to a .tmp-named sibling and renamed to
								// the final name only at the end, so the final folder appears only
								// after all files and Data.txt are in place.
								var dir = Domain.DiLandRepository.Current.PendingImportDataDirectory.GetChildDirectory(destinationDir.GetNameWithChangedExtension(".tmp"));
								var filesDir = dir.GetChildDirectory("Resources");

								foreach (var hash in GetHashes(element))
								{
									var fileAtHash = this.filesByHashDirectory.GetChildFile(hash);
									// Files go under Resources with their hash as the file name,
									// the same value the XML carries in its FileName attributes.
									fileAtHash.CopyThroughtTo(filesDir.GetChildFile(hash).FullName);
								}

								var dataFile = dir.GetChildFile("Data.txt");
								File.WriteAllText(dataFile.FullName, dataFileContent);

								//Rinomino la cartella
								dir.Rename(destinationDir.Name);

								return true;
							};

						// The registry key is a fixed string and the value is the hash of the
						// downloaded text, so different content gives a different value under the
						// same key.
						var remoteXmlContent = "ServerDigitalSignageDataFileContent";
						var remoteXmlHash = StringUtils.Hash(dataFileContent);
						ObjectHashRegistry.ExecuteAndHash(remoteXmlContent, remoteXmlHash, addPendingImports);
					}
				}
			}
		}

		/// <summary>
		/// Yields the FileName attribute of every descendant at any depth; the walk is lazy and
		/// runs again each time the sequence is enumerated.
		/// </summary>
		private IEnumerable<string> GetHashes(XElement element)
		{
			foreach (var child in element.Descendants())
			{
				var attr = child.Attribute("FileName");
				if (attr != null)
				{
					yield return attr.Value;
				}
			}
		}

		/// <summary>
		/// Verifica che il percorso relativo resti all'interno della directory base.
		/// </summary>
		private static void EnsureInsideDirectory(string baseFullName, string relativePath)
		{
			// The trailing separator makes the prefix test match whole folder names. With base
			// C:\store, "ab12" resolves to C:\store\ab12 and passes; "..\x" resolves to C:\x and
			// throws; a sibling C:\store2\f would fail too, since it lacks the "C:\store\" prefix.
			var basePath = Path.GetFullPath(baseFullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
			if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidDataException(string.Format("Nome file non valido nel contenuto: {0}", relativePath));
			}
		}

		private readonly object finalizeAllFilesSyncObject = new object();

		private ValnoRa.DiLand.Library.ValnoRaDiLandKioskConfig.WSSoapClient GetServiceClient()
		{
			// One 30-second timeout covers open, send, receive and close. Buffers and reader
			// quotas are set to int.MaxValue so large payloads are not rejected; only depth is
			// limited, to 32.
			var timeout = TimeSpan.FromSeconds(30);
			int bufferSize = int.MaxValue;

			var endpointAddress = new EndpointAddress("http://server.example/kioskconfig/ws.asmx");
			var binding = new BasicHttpBinding
							  {
								  ReceiveTimeout = timeout,
								  OpenTimeout = timeout,
								  SendTimeout = timeout,
								  CloseTimeout = timeout,
								  MaxBufferSize = bufferSize,
								  MaxBufferPoolSize = bufferSize,
								  MaxReceivedMessageSize = bufferSize,
								  ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas
													 {
														 MaxDepth = 32,
														 MaxStringContentLength = bufferSize,
														 MaxArrayLength = bufferSize,
														 MaxBytesPerRead = bufferSize,
														 MaxNameTableCharCount = bufferSize
													 }
							  };
			return new WSSoapClient(binding, endpointAddress);
		}

		/// <summary>
		/// Application id per il configurationService su DiLand.
		/// </summary>
		private readonly string applicationId;

		private readonly Downloader downloader;

		private readonly DirectoryInfoEx filesByHashDirectory;

		/// <summary>
		/// Group key per il configurationService su DiLand.
		/// </summary>
		private readonly string groupKey;

		/// <summary>
		/// Customer key per il configurationService su DiLand.
		/// </summary>
		private readonly string customerKey;

	}
}
