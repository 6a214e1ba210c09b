/*
 * Syncs a Qualanex wholesale-lab output profile and its product files with the remote service.
 * OnExecute first fetches the shop details for the profile's ShopCode and saves the identify
 * number, the enabled lab codes and the raw XML in one UnitOfWork. It then compares the local
 * Index.xml with the advertised index hash and stops if the hash matches and the lab list is
 * unchanged. Otherwise it downloads the index and fetches each listed file into a ".local" side
 * file, reusing local files with a matching hash. Next it moves every ".local" file over its
 * target. The new index is installed only if nothing failed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles;
using ValnoRa.DiLand.WebReferences;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLab
{
    /// <summary>
    /// Fetches the shop settings from the Qualanex service, stores them on the output profile,
    /// then syncs the local product files against the remote index.
    /// </summary>
    internal class DownloadQualanexWholesaleLabUpdatesFromServerJob : Job
    {
        readonly DirectoryInfoEx directory;
        readonly object outputProfileKey;

        public DownloadQualanexWholesaleLabUpdatesFromServerJob(object outputProfileKey, DirectoryInfoEx directory)
        {
            this.outputProfileKey = outputProfileKey;
            this.directory = directory;
            Logger = LogManager.GetLogger(this);
        }

        public override bool CancellationSupported => true;

        public override bool ProgressSupported => true;

        protected override void OnExecute()
        {
            // With no internet connection the job ends quietly without touching the profile or the
            // files.
            if (!NetUtils.CheckForInternetConnection())
                return;

            var proxies = ProxyManager.GetProxies();
            var qualanexItalyService = proxies.QualanexWholesaleLabService;

            XElement shopDetailsXml = null;

            // The set holds the lower-cased directory names whose files are synced: "categories"
            // plus the code of each enabled lab.
            var localHashes = new HashSet<string> { "categories" };
            bool updateOutputProfiles = false;
            using (UnitOfWork uow = new UnitOfWork())
            {
                var outputProfile = uow.GetObjectByKey<QualanexWholesaleLabOutputProfile>(outputProfileKey);
                if (outputProfile == null)
                    throw new ApplicationException("Invalid 'outputProfileKey'!");

                // Without a ShopCode the error is logged and the job returns before any service
                // call, leaving the profile unchanged.
                if (outputProfile.ShopCode.IsNullOrEmpty())
                {
                    Logger.Error("ShopCode non configurato => esce");
                    return;
                }

                string shopDetailsXmlText = qualanexItalyService.GetShopDetails(outputProfile.ShopCode);
                shopDetailsXml = XElement.Parse(shopDetailsXmlText);

                outputProfile.IdentifyNumber = shopDetailsXml.GetAttributeValueOrDefault("IdentifyNumber", string.Empty);

                var labs = new List<string>();
                foreach (XElement tmpLab in shopDetailsXml.Descendants("Lab"))
                {
                    // A lab counts only if its IsEnabled attribute is true and its Code is not
                    // empty.
                    bool enabled = tmpLab.GetAttributeValueOrDefault("IsEnabled", false);
                    if (enabled)
                    {
                        string labCode = tmpLab.GetAttributeValueOrDefault("Code", string.Empty);
                        if (labCode.HasContent())
                        {
                            labs.Add(labCode);
                            localHashes.Add(labCode.ToLower(CultureInfo.InvariantCulture));
                        }
                    }
                }

                var labsString = string.Join(",", labs.ToArray());

                // A changed lab list forces a full file pass even if the index hash matches, so
                // that files in newly enabled lab directories are fetched. The comparison ignores
                // case, so "A,B" equals "a,b".
                updateOutputProfiles = !string.Equals(labsString, outputProfile.Labs, StringComparison.OrdinalIgnoreCase);

                outputProfile.Labs = labsString;
                outputProfile.ShopDetails = shopDetailsXmlText;

                uow.CommitChanges();
                // The fix fees are initialized only after the commit, so they see the stored
                // profile.
                OutputProfileFixFee.Initialize();
            }

            // These three attributes are required; if one is missing, Attribute returns null and
            // reading Value throws.
            string productsIndexUri = shopDetailsXml.Attribute("ProductsIndexUri").Value;
            string productsIndexHash = shopDetailsXml.Attribute("ProductsIndexHash").Value;
            string productsRoot = shopDetailsXml.Attribute("ProductsRoot").Value;

            var indexFile = directory.GetChildFile("Index.xml");
            if (!updateOutputProfiles && indexFile.Exists && string.Equals(indexFile.Hash(), productsIndexHash, StringComparison.OrdinalIgnoreCase))
                return;

            using (WebClient webClient = new WebClient())
            {
                var temporaryIndexFile = indexFile.GetTemporary();

                webClient.DownloadFile(productsIndexUri, temporaryIndexFile.FullName);

                XElement indexXml = XElement.Load(temporaryIndexFile.FullName);
                var remoteFiles = indexXml.Descendants("File").ToList();

                ReportProgress(0, remoteFiles.Count);
                int progress = 0;
                bool failed = false;

                // The map takes in every file already under the directory, including leftover
                // ".local" files, so any file with a wanted hash can be copied instead of
                // downloaded.
                var localHashesFiles = GetLocalHashes(directory.FullName);

                foreach (XElement file in remoteFiles)
                {
                    CheckStatus();

                    string fileName = file.Attribute("Name").Value;
                    string fileHash = file.Attribute("Hash").Value;
                    string fileDirectory = file.GetAttributeValueOrDefault("Directory", string.Empty);

                    // Files in a directory that is not in the allowed set are skipped without
                    // advancing the progress counter.
                    if (fileDirectory.HasContent() && !localHashes.Contains(fileDirectory.ToLower(CultureInfo.InvariantCulture)))
                        continue;

                    var localFile = fileDirectory.IsNullOrEmpty() ? directory.GetChildFile(fileName) : directory.GetChildDirectory(fileDirectory).GetChildFile(fileName);

                    // An entry whose resolved path leaves the sync directory, for example through
                    // "..", is logged and skipped.
                    if (!IsInsideDirectory(localFile.FullName, directory.FullName))
                    {
                        Logger.Error("Percorso del file non valido: " + fileName);
                        continue;
                    }

                    // Downloads go to a ".local" sibling, so the current file stays unchanged
                    // until the move phase.
                    var temporaryLocalFile = new FileInfoEx(localFile.FullName + ".local");

                    try
                    {
                        if (localFile.Exists && string.Equals(localFile.Hash(), fileHash, StringComparison.OrdinalIgnoreCase))
                            continue;

                        if (temporaryLocalFile.Exists && string.Equals(temporaryLocalFile.Hash(), fileHash))
                            continue;

                        // A file with the same hash already on disk is copied under the new name
                        // instead of being downloaded.
                        if (localHashesFiles.ContainsKey(fileHash))
                        {
                            File.Copy(localHashesFiles[fileHash], temporaryLocalFile.FullName, true);
                            continue;
                        }

                        // The remote address is plain string concatenation, so productsRoot must
                        // already end with a separator.
                        string remoteFile = productsRoot + fileName;
                        if (fileDirectory.HasContent())
                            remoteFile = productsRoot + fileDirectory + "/" + fileName;
                        webClient.DownloadFile(remoteFile, temporaryLocalFile.FullName);
                        // Recording the new download lets later entries with the same hash be
                        // copied from it.
                        localHashesFiles.Add(fileHash, temporaryLocalFile.FullName);
                    }
                    catch (Exception ex)
                    {
                        // A failed entry loses its partial ".local" file and marks the run as
                        // failed, and the loop goes on with the next entry.
                        temporaryLocalFile.SafeDelete();
                        failed = true;
                        Logger.Error("Errore nel download del file", LogParams.Add("Name", fileName), ex);
                        continue;
                    }
                    finally
                    {
                        // The finally block also runs on the continue statements inside the try,
                        // so cached, copied and failed entries all advance the counter.
                        progress++;
                        ReportProgress(progress, remoteFiles.Count);
                    }
                }

                // Completion is reported explicitly because entries skipped before the try do not
                // reach the counter.
                ReportProgress(1, 1);

                // This moves every ".local" file in the tree, including ones left over from
                // earlier runs, over its target.
                foreach (string file in Directory.GetFiles(directory.FullName, "*.local", SearchOption.AllDirectories))
                {
                    try
                    {
                        FileInfoEx fileInfo = new FileInfoEx(file.Replace(".local", string.Empty));
                        fileInfo.SafeDelete();
                        File.Move(file, fileInfo.FullName);
                    }
                    catch (Exception ex)
                    {
                        failed = true;
                        Logger.Error(ex);
                    }
                }

                // The index is replaced last and only when every file succeeded, so an interrupted
                // or incomplete run does not match the hash next time and gets done again.
                if (!failed)
                    temporaryIndexFile.MoveTo(indexFile.FullName, true);
            }
        }

        private static bool IsInsideDirectory(string path, string baseDirectory)
        {
            // The base gets exactly one trailing separator, so for a base of "C:\data" the path
            // "C:\data2\x" is rejected while "C:\data\x" passes.
            string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Every file in the tree is hashed on each run. When files share a hash, only the first
        /// path found is kept.
        /// </summary>
        private Dictionary<string, string> GetLocalHashes(string directory)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (var file in Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories))
            {
                var hash = file.Hash();
                if (!result.ContainsKey(hash))
                    result.Add(hash, file);
            }

            return result;
        }
    }
}
