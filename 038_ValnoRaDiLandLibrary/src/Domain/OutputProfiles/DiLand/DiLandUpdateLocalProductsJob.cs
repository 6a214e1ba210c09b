/*
 * Keeps a local copy of the data exported by the DiLand server, using hashes to skip work that is
 * already done. The job fetches an XML index and compares its hash with the one stored in
 * IndexHash.txt. For each listed file it fills a cache in Hashes, named by content hash. It then
 * either stages the file beside a repository file with a ".importing" suffix, or copies it into
 * Data.tmp, which finally replaces Data. The index hash is written last, so a run that stops
 * midway is repeated in full next time.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Components;
using Org.Mentalis.Files;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand
{
	public class DiLandUpdateLocalProductsJob : Job
	{
		private readonly DiLandOutputProfile outputProfile;
		public DiLandUpdateLocalProductsJob(DiLandOutputProfile outputProfile)
		{
			this.outputProfile = outputProfile;
		}
		protected override void OnExecute()
		{
			// With no host set, or a host that does not answer, the job returns and local data is
			// left as it is.
			if (string.IsNullOrEmpty(outputProfile.Host))
			{
				Logger.Info("Host non impostato => esce");
				return;
			}
			if (!outputProfile.IsConnectionAvailable())
			{
				Logger.Info("L'host non risponde => esce");
				return;
			}
			IDiLandServer diLandServer = outputProfile.GetDiLandServer();
			DirectoryInfoEx localHashesDir = outputProfile.LocalDirectory.GetChildDirectory("Hashes");
			FileInfoEx indexHashFile = outputProfile.LocalDirectory.GetChildFile("IndexHash.txt");
			var localHashes = new IniReader(outputProfile.LocalDirectory.GetChildFile("FileHashes.ini").FullName);
			string indexContent = diLandServer.GetExportedDataIndex();
			// An empty index also ends the job with nothing changed.
			if (StringUtils.IsNullOrEmpty(indexContent))
			{
				return;
			}
			var indexHash = StringUtils.Hash(indexContent);
			// A match means the index is the same as at the last completed run; when the file
			// can't be read, the default null is compared instead.
			if (String.Equals(indexHashFile.ReadAllTextOrDefault(null), indexHash))
			{
				return;
			}
			var workingDir = outputProfile.LocalDirectory.GetChildDirectory("Data.tmp");
			// Emptied first so that files left by an interrupted run do not end up in the new Data
			// folder.
			workingDir.SafeDeleteContent();
			var indexXml = XElement.Parse(indexContent);
			var repositoryDir = DiLandRepository.Current.Directory;
			List<XElement> nodes = indexXml.Elements("File").ToList();
			int progressCount = 0;
			foreach (var node in nodes)
			{
				var name = node.Attribute("Name").Value;
				var directory = node.Attribute("Directory").Value;
				var serverFileHash = node.Attribute("Hash").Value;
				// Cache entries are named by the server hash, so identical content listed twice is
				// downloaded only once.
				var localDiLandFileToReplace = localHashesDir.GetChildFile(serverFileHash);
				EnsureInside(localHashesDir.FullName, localDiLandFileToReplace.FullName);
				if (!localDiLandFileToReplace.Exists)
				{
					var exportedFileContents = diLandServer.GetExportedFile(serverFileHash);
					// Writing to a temporary file and then moving it means a partial download
					// never appears under the hash name.
					var tempFile = localDiLandFileToReplace.GetTemporary();
					File.WriteAllBytes(tempFile.FullName, exportedFileContents);
					tempFile.MoveTo(localDiLandFileToReplace.FullName, true);
				}
				if (StringUtils.HasContent(directory))
				{
					var launchFile = repositoryDir.GetChildDirectory(directory).GetChildFile(name);
					EnsureInside(repositoryDir.FullName, launchFile.FullName);
					var launchTemp = new FileInfoEx(launchFile.FullName + ".importing");
					// The FileHashes.ini key is the hash of the target's full path, and its value
					// is the server hash last staged there. A copy is made when the target is
					// missing or that value differs, ignoring case.
					var localHashKey = StringUtils.Hash(launchFile.FullName);
					var localHashValue = localHashes.ReadString("Files", localHashKey, String.Empty);
					if (!launchFile.Exists || !localHashValue.Equals(serverFileHash, StringComparison.OrdinalIgnoreCase))
					{
						localDiLandFileToReplace.CopyTo(launchTemp.FullName, true);
						localHashes.Write("Files", localHashKey, serverFileHash);
					}
				}
				else
				{
					var destination = workingDir.GetChildFile(name);
					EnsureInside(workingDir.FullName, destination.FullName);
					localDiLandFileToReplace.CopyTo(destination.FullName, true);
				}
				ReportProgress(++progressCount, nodes.Count);
			}
			// Swap: the old Data is deleted and Data.tmp is moved into its place.
			var localDataDir = outputProfile.LocalDirectory.GetChildDirectory("Data");
			localDataDir.SafeDelete();
			workingDir.MoveTo(localDataDir.FullName);
			workingDir.SafeDelete();
			File.WriteAllText(indexHashFile.FullName, indexHash);
		}

		/// <summary>
		/// For example, base "C:\Data" becomes "C:\Data\". Then "C:\Data\a.txt" passes,
		/// "C:\DataOld\a.txt" fails thanks to the appended separator, and "C:\Data\..\b" resolves
		/// to "C:\b" and throws.
		/// </summary>
		private static void EnsureInside(string basePath, string path)
		{
			var fullBase = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if (!Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
			{
				throw new ApplicationException("Percorso non valido: " + path);
			}
		}

	}
}
