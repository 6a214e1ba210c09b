/*
 * Fetches an account configuration from the remote service, then downloads and decompresses every
 * file it lists. It rebuilds the configuration's folder tree in a temporary directory. Downloads
 * are cached by hash in the "Files" directory and decompressed copies in "Decompressed", so
 * repeated runs fetch only new content. With no debug directory the run is automatic: an unchanged
 * configuration hash ends the job early. Otherwise the tree is copied into the repository's
 * pending import folder inside ObjectHashRegistry.ExecuteAndHash. With a debug directory the hash
 * check is skipped and the tree is copied there as well.
 */
using System;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using System.Collections.Generic;
using System.Xml.Linq;
using ValnoRa.Base.Utils;
using System.Linq;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.Base.IO;
using ValnoRa.SDSystem.Library;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor
{
	public class DownloadSelvaLorUpdatesFromServerJob : Job
	{
		#region fields
		private readonly string accountCode;
		private readonly string configurationCode;
		private readonly DirectoryInfoEx debugOutputDirectory;

		#endregion

		#region constructors
		/// <summary>
		/// A null debugOutputDirectory makes the run automatic.
		/// </summary>
		public DownloadSelvaLorUpdatesFromServerJob(string accountCode, string configurationCode, DirectoryInfoEx debugOutputDirectory = null)
		{
			this.accountCode = accountCode;
			this.configurationCode = configurationCode;
			this.debugOutputDirectory = debugOutputDirectory;
		}

		#endregion

		#region methods

		protected override void OnExecute()
		{
			if (!NetUtils.CheckForInternetConnection())
			{
				Logger.Info("Nessuna connessione a Internet => esce");
				return;
			}
			bool isAutomatic = debugOutputDirectory == null;
			var tempCtx = new TemporaryContext();
			var destinationDir = tempCtx.GetDirectory();
			var remoteService = ProxyManager.GetProxies().RemoteService;
			// Null content means the account has no such storage.
			string configurationContent = remoteService.GetAccountConfigurationContent(accountCode, configurationCode);
			if (configurationContent == null)
			{
				Logger.Info("Storage non esistente => esce");
				return;
			}
			var hash = StringUtils.Hash(configurationContent);
			if (isAutomatic)
			{
				if (ObjectHashRegistry.HasSameHash("SelvaLorConfiguration", hash))
				{
					return;
				}
			}
			var xml = XElement.Parse(configurationContent);
			string uriPattern = remoteService.GetDownloadFileFromStorageUriPattern(accountCode);
			var filesDir = SDSystemUtils.GetDirectory("Files");
			var decompressedDir = SDSystemUtils.GetDirectory("Decompressed");
			int progressCount = 0;
			var nodes = xml.Descendants("File").ToList();
			// The first pass adds up the KB of files not yet cached, which lets progress follow
			// bytes read. A missing Length counts as 0. Division is integral: 3000 bytes gives 2
			// KB and 500 bytes gives 0.
			long totalKB = 0, readKB = 0;
			foreach (var node in nodes)
			{
				string hashOfFile = node.Attribute("Hash").Value;
				var localFile = filesDir.GetChildFile(hashOfFile);
				if (!localFile.Exists)
				{
					var lengthKB = long.Parse(XLinqUtils.GetAttributeValueOrDefault(node, "Length", "0")) / 1024;
					totalKB += lengthKB;
				}
			}
			// When nothing needs fetching, or each missing file is under 1 KB, totalKB is 0 and
			// progress counts files instead.
			var progressByReadBytes = totalKB > 0;
			foreach (var node in nodes)
			{
				string nameOfFile = node.Attribute("Name").Value;
				string hashOfFile = node.Attribute("Hash").Value;
				var lengthKB = long.Parse(XLinqUtils.GetAttributeValueOrDefault(node, "Length", "0")) / 1024;
				var localFile = filesDir.GetChildFile(hashOfFile);
				// Both derived paths are checked before anything is written, because the Hash
				// attribute is used as a file name.
				EnsureInside(filesDir.FullName, localFile.FullName);
				EnsureInside(decompressedDir.FullName, decompressedDir.GetChildFile(hashOfFile).FullName);
				if (!localFile.Exists)
				{
					CheckStatus();
					var tempLocalFile = localFile.GetNewTemporary();
					var uri = String.Format(uriPattern, hashOfFile);
					NetUtils.DownloadFile(uri, tempLocalFile.FullName, (long thisFileReadBytes, long thisFileTotalBytes, int thisFileProgressPercent) =>
					{
						this.CheckStatus();
						if (progressByReadBytes)
						{
							var thisFileReadKB = thisFileReadBytes / 1024;
							var totalReadKB = readKB + thisFileReadKB;
							// Example: 200 KB from earlier files plus 50 KB read of this one, out
							// of 1000 KB, gives 250*100/1000 = 25.
							var totalProgress = Convert.ToInt32((totalReadKB * 100) / totalKB);
							ReportProgress(totalProgress, 100);
						}
					});
					// Progress moves on by the declared length, not by the bytes actually
					// received.
					readKB += lengthKB;
					// A downloaded file whose hash does not match its name throws before the move,
					// so it never enters the cache.
					if (!String.Equals(tempLocalFile.Hash(), hashOfFile, StringComparison.OrdinalIgnoreCase))
					{
						throw new ApplicationException("File non scaricato correttamente!");
					}
					tempLocalFile.MoveTo(localFile.FullName, true);
				}
				var decompressedLocalFile = decompressedDir.GetChildFile(hashOfFile);
				if (!decompressedLocalFile.Exists)
				{
					SDSystemUtils.DecompressFile(localFile.FullName, decompressedLocalFile.FullName);
				}
				progressCount++;
				if (!progressByReadBytes)
				{
					ReportProgress(progressCount, nodes.Count);
				}
			}
			{
				// Reparses the configuration from its root. The file count from the download loop
				// becomes the progress total for the copy.
				var node2 = XElement.Parse(configurationContent);
				CopyFiles(node2, destinationDir, progressCount);
				if (isAutomatic)
				{
					ObjectHashRegistry.ExecuteAndHash("SelvaLorConfiguration", hash, () =>
					{
						// The tree is copied under a ".tmp" name and then renamed to ".ok", so the
						// ".ok" name appears only once the copy is complete.
						var tempDestinationDir = DiLandRepository.Current.PendingImportDataDirectory.GetChildDirectory(destinationDir.GetNameWithChangedExtension(".tmp"));
						destinationDir.CopyTo(tempDestinationDir.FullName);
						tempDestinationDir.Rename(destinationDir.GetNameWithChangedExtension(".ok"));
						return true;
					});
				}
				if (debugOutputDirectory != null)
				{
					destinationDir.CopyTo(debugOutputDirectory.FullName);
				}
				tempCtx.Dispose();
			}
		}

		/// <summary>
		/// Recursive. Each File element is copied from Decompressed, by hash, to its Name in
		/// currentDir; a source that isn't there is skipped without error. Each Directory element
		/// becomes a subfolder and is handled the same way. totalCount starts again at 0 in every
		/// call.
		/// </summary>
		private void CopyFiles(XElement node, DirectoryInfoEx currentDir, int totalFiles)
		{
			int totalCount = 0;
			var configurationFilesDirectory = SDSystemUtils.GetDirectory("Decompressed");
			foreach (var fileNode in node.Elements("File"))
			{
				var name = fileNode.Attribute("Name").Value;
				var hash = fileNode.Attribute("Hash").Value;
				var sourceFile = configurationFilesDirectory.GetChildFile(hash);
				EnsureInside(configurationFilesDirectory.FullName, sourceFile.FullName);
				if (sourceFile.Exists)
				{
					var destinationFile = currentDir.GetChildFile(name);
					EnsureInside(currentDir.FullName, destinationFile.FullName);
					sourceFile.CopyTo(destinationFile.FullName, overwrite: true);
				}
				totalCount++;
				ReportProgress(totalCount, totalFiles);
			}
			foreach (var directoryNode in node.Elements("Directory"))
			{
				var name = directoryNode.Attribute("Name").Value;
				var destinationSubDir = currentDir.GetChildDirectory(name);
				EnsureInside(currentDir.FullName, destinationSubDir.FullName);
				CopyFiles(directoryNode, destinationSubDir, totalFiles);
			}
		}

		/// <summary>
		/// Same prefix test as in the DiLand job: a Name such as "..\x" resolves outside the base
		/// and throws.
		/// </summary>
		private static void EnsureInside(string basePath, string path)
		{
			var fullBase = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
			{
				throw new ApplicationException("Percorso non valido: " + path);
			}
		}
		#endregion
	}
}
