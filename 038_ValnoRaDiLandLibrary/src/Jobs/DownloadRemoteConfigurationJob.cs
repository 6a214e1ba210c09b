/*
 * Downloads the remote configuration stored under "CONFIG_" plus code, an XML tree of Directory
 * and File elements, and turns it into a folder tree. Content files are fetched by hash into the
 * shared Files folder, checked against that hash and decompressed into the Decompressed folder,
 * and both folders keep their contents across runs. CopyFiles then rebuilds the named tree in a
 * temporary directory from the decompressed copies. In normal mode the tree is handed to the
 * pending-import folder and the configuration hash is recorded, so an unchanged configuration is
 * skipped on the next run. With a debug directory the hash registry is bypassed and the tree is
 * copied there instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class DownloadRemoteConfigurationJob : Job
    {
        readonly string code;
        readonly DirectoryInfoEx debugOutputDirectory;

        public DownloadRemoteConfigurationJob(string code, DirectoryInfoEx debugOutputDirectory = null)
        {
            this.code = code;
            this.debugOutputDirectory = debugOutputDirectory;
        }

        protected override void OnExecute()
        {
            if (!NetUtils.CheckForInternetConnection())
            {
                Logger.Info("Nessuna connessione a Internet => esce");
                return;
            }

            var storageName = "CONFIG_" + code;
            // With a debug folder the hash registry is neither checked nor updated, so every debug
            // run processes the configuration again.
            var useHashRegistry = debugOutputDirectory == null;

            var context = new TemporaryContext();
            var destinationDir = context.GetDirectory();

            var proxy = ProxyManager.GetProxies().StorageService;

            var content = proxy.GetStorageContent(storageName);

            if (content == null)
            {
                Logger.Info("Storage non esistente => esce");
                return;
            }

            // Hash of the whole XML text, so any change in it, even to one attribute, leads to a
            // new import.
            var newHash = ValnoRa.Base.StringUtils.Hash(content);

            if (useHashRegistry && ObjectHashRegistry.HasSameHash("RemoteConfiguration", newHash))
                return; //Configurazione già scaricata

            var configuration = XElement.Parse(content);
            var downloadFilePattern = proxy.GetDownloadFileFromStorageUriPattern();
            var filesDir = SDSystem.Library.SDSystemUtils.GetDirectory("Files");
            var decompressedFiles = SDSystem.Library.SDSystemUtils.GetDirectory("Decompressed");

            var fileIndex = 0;

            // Descendants includes File elements at every nesting depth, so this list covers the
            // same files that CopyFiles visits recursively.
            var files = configuration.Descendants("File").ToList();

            totalKB = 0;
            readKB = 0;

            // First pass: it sums only the sizes of files not yet in the Files folder, because
            // only those will be downloaded. Length is in bytes and is truncated to KB, so 1500
            // bytes count as 1 KB, anything under 1024 bytes as 0, and a missing Length as 0.
            foreach (var elem in files)
            {
                var name = elem.Attribute("Hash").Value;
                var file = filesDir.GetChildFile(name);

                if (!file.Exists)
                {
                    var fileLength = long.Parse(elem.GetAttributeValueOrDefault("Length", "0")) / 1024;
                    totalKB += fileLength;
                }
            }

            // If no missing file declares a size, progress falls back to a per-file report at the
            // end of each loop iteration.
            progressByReadBytes = totalKB > 0;


            foreach (var elem in files)
            {
                fileIndex += 1;
                var name = elem.Attribute("Name").Value;
                var hash = elem.Attribute("Hash").Value;
                var fileLength = long.Parse(elem.GetAttributeValueOrDefault("Length", "0")) / 1024;

                // The hash is used as a file name in both folders, so it must not resolve outside
                // them.
                EnsureInsideDirectory(filesDir, hash);
                EnsureInsideDirectory(decompressedFiles, hash);

                var file = filesDir.GetChildFile(hash);

                //Scarica file
                if (!file.Exists)
                {
                    CheckStatus(true);

                    // Downloads into a new temporary file and moves it to the hash name only after
                    // its own hash matches, ignoring case. A mismatch throws, so this code never
                    // stores content under a hash it does not match.
                    var downloaded = file.GetNewTemporary();
                    var downloadUrl = string.Format(downloadFilePattern, hash);

                    NetUtils.DownloadFile(downloadUrl, downloaded.FullName, OnDownloadProgress);
                    // readKB advances only after a file completes; OnDownloadProgress adds the
                    // partial kilobytes of the file in progress.
                    readKB += fileLength;

                    if (!String.Equals(downloaded.Hash(), hash, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ApplicationException("File non scaricato correttamente!");
                    }

                    downloaded.MoveTo(file.FullName, overwrite: true);
                }

                //Copia file
                var decompressedFile = decompressedFiles.GetChildFile(hash);

                // Decompression is skipped when a decompressed copy already exists, so
                // configurations that share files reuse earlier work.
                if (!decompressedFile.Exists)
                {
                    SDSystem.Library.SDSystemUtils.DecompressFile(file.FullName, decompressedFile.FullName);
                }

                if(!progressByReadBytes) ReportProgress(fileIndex, files.Count());
            }


            var finalConfiguration = XElement.Parse(content);

            // After the loop fileIndex equals the number of File elements, and CopyFiles uses it
            // as the total for its progress.
            CopyFiles(finalConfiguration, destinationDir, fileIndex);

            if (useHashRegistry)
            {
                // Passes the new hash together with the publishing step. The tree is copied under
                // a ".tmp" name and only then renamed to ".ok", so the ".ok" directory appears
                // only after the copy has finished.
                ObjectHashRegistry.ExecuteAndHash("RemoteConfiguration", newHash, () =>
                {
                    var pendingDir = DiLandRepository.Current.PendingImportDataDirectory.GetChildDirectory(destinationDir.GetNameWithChangedExtension(".tmp"));
                    destinationDir.CopyTo(pendingDir.FullName);
                    pendingDir.Rename(destinationDir.GetNameWithChangedExtension(".ok"));
                    return true;
                });
            }


            if (debugOutputDirectory != null)
            {
                destinationDir.CopyTo(debugOutputDirectory.FullName);
            }

            // The temporary directory is released only here, after every copy out of it.
            context.Dispose();
        }

        /// <summary>
        /// Rebuilds one level of the tree in currentDir: each File element is copied from the
        /// Decompressed folder under its Name, then each Directory element is handled recursively
        /// in a subfolder of the same name. A file without a decompressed copy is skipped but still
        /// counted. fileIndex restarts at 0 in each call, while totalFiles is passed down
        /// unchanged.
        /// </summary>
        void CopyFiles(XElement node, DirectoryInfoEx currentDir, int totalFiles)
        {
            var fileIndex = 0;
            var decompressedFiles = SDSystem.Library.SDSystemUtils.GetDirectory("Decompressed");

            foreach (var childFile in node.Elements("File"))
            {
                var fileName = childFile.Attribute("Name").Value;
                var hash = childFile.Attribute("Hash").Value;

                var sourceFile = decompressedFiles.GetChildFile(hash);

                if (sourceFile.Exists)
                {
                    // File and directory names come from the downloaded XML, so each one is
                    // checked before it is used.
                    EnsureInsideDirectory(currentDir, fileName);
                    var destinationFile = currentDir.GetChildFile(fileName);
                    sourceFile.CopyTo(destinationFile.FullName, true);
                }

                fileIndex += 1;

                ReportProgress(fileIndex, totalFiles);
            }

            foreach (var childDir in node.Elements("Directory"))
            {
                var dirName = childDir.Attribute("Name").Value;
                EnsureInsideDirectory(currentDir, dirName);
                CopyFiles(childDir, currentDir.GetChildDirectory(dirName), totalFiles);
            }
        }

        /// <summary>
        /// Throws unless childName combined with directory resolves inside directory. The separator
        /// added to the base rejects siblings that share a prefix: with base C:\Data, "..\DataX\a"
        /// resolves to C:\DataX\a, which starts with "C:\Data" but not with "C:\Data\".
        /// </summary>
        static void EnsureInsideDirectory(DirectoryInfoEx directory, string childName)
        {
            var basePath = Path.GetFullPath(directory.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(directory.FullName, childName));

            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApplicationException("Percorso non valido: " + childName);
            }
        }

        /// <summary>
        /// Kilobytes to be downloaded in this run, set by the first pass of OnExecute.
        /// </summary>
        long totalKB;

        /// <summary>
        /// Kilobytes of files fully downloaded so far in this run.
        /// </summary>
        long readKB;

        /// <summary>
        /// True when totalKB is positive; it selects byte-based progress here over per-file
        /// progress in OnExecute.
        /// </summary>
        bool progressByReadBytes;

        /// <summary>
        /// Progress callback for NetUtils.DownloadFile. It runs the status check on every call and,
        /// in byte mode, reports the overall percent: with totalKB 1000, readKB 400 and 204800
        /// bytes of the current file read, 400 + 200 = 600 KB gives 60.
        /// </summary>
        void OnDownloadProgress(long thisFileReadBytes, long thisFileTotalBytes, int thisFileProgressPercent)
        {
            CheckStatus(true);

            if (progressByReadBytes)
            {
                var thisFileReadKB = thisFileReadBytes / 1024;
                var totalReadKB = readKB + thisFileReadKB;
                var progress = Convert.ToInt32((totalReadKB * 100) / totalKB);
                ReportProgress(progress, 100);
            }
        }
    }
}
