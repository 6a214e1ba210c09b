/*
 * Uploads the local directories of transfer orders to an FTP server, then calls the URLs listed
 * next to them. OnBeforeExecute opens one connection from the profile and hooks its progress
 * event, and OnAfterExecute closes and disposes it, so the ftp field is only usable between those
 * two hooks. In between, each TransferOrder walks its directory recursively through
 * UploadDirectoryContent, UploadDirectory and UploadFile. Files and new directories are sent under
 * temporary names and renamed when complete. Items already on the server under their final name
 * are skipped or continued. Progress is counted in kilobytes, from the transfer event and from
 * skipped or resumed bytes.
 */
namespace ValnoRa.DiLand.Library.Domain.UploadProfiles
{
    using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Utils;
using Rebex.IO;
using Rebex.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
    using ValnoRa.Base.Logging;
using System.Net;

    public class FtpUploadOrdersJob : MultiStepTransferOrdersJob
    {
        /// <summary>
        /// Read once from the profile at construction, so later profile changes do not affect a
        /// running job.
        /// </summary>
        private readonly bool canResume;
        private readonly FtpUploadProfile ftpUploadProfile;
        /// <summary>
        /// Running byte total from the progress event; with lastDiffValue it turns byte deltas into
        /// whole-kilobyte progress steps.
        /// </summary>
        private long bytesTransferred;
        private IFtp ftp;
        private int lastDiffValue;

        public FtpUploadOrdersJob(FtpUploadProfile ftpUploadProfile, ICollection<object> transferOrderKeys) : base(transferOrderKeys)
        {
            this.ftpUploadProfile = ftpUploadProfile;
            canResume = ftpUploadProfile.ResumeUploadEnabled;
        }

        protected override TransferOrderMode GetTransferOrderMode() =>
            TransferOrderMode.Internet;

        protected override void OnAfterExecute()
        {
            ftp.Disconnect();
            ftp.Dispose();
            base.OnAfterExecute();
        }

        protected override void OnBeforeExecute()
        {
            base.OnBeforeExecute();
            ftp = ftpUploadProfile.ConnectToFtp();
            ftp.TransferProgressChanged += WhenFtpTransferProgressChanged;
        }

        protected override void TransferOrder(TransferOrder order)
        {
            UploadDirectoryContent(order.Directory, order.OutputProfile);
            // The URLs are called only after the whole directory upload returns. The control file
            // itself is never uploaded, because its name starts with "__".
            CallUrlsToGet(order.Directory.GetChildFile("__UrlsToGet.txt"));
        }

        private void CallUrlsToGet(FileInfoEx urlsToGetFile)
        {
            if (urlsToGetFile.Exists)
            {
                using (WebClient client = new WebClient())
                {
                    string[] lines = File.ReadAllLines(urlsToGetFile.FullName);
                    // Each line is requested in turn; a failed request is logged and the loop goes
                    // on with the next line.
                    foreach (string url in lines)
                    {
                        try
                        {
                            string result = client.DownloadString(url);
                            Logger.Info("CallUrlsToGet", LogParams.Add("Url", url).And("Result", result), null);
                        } catch (Exception exc)
                        {
                            Logger.Error(exc);
                        }
                    }
                }
            }
        }

        private void UploadDirectory(DirectoryInfoEx directory, FileSystemItemCollection ftpList, OutputProfile outputProfile)
        {
            bool zipDirectory = outputProfile.UploadZippedDirectoryViaFtp;
            if (zipDirectory)
            {
                using (TemporaryContext context = new TemporaryContext())
                {
                    // The archive takes the directory's name with a .zip extension and sits in a
                    // temporary directory that is released after the upload.
                    FileInfoEx zipFile = context.GetDirectory().GetChildFile($"{directory.GetNameWithChangedExtension(".zip")}");
                    ZipUtils.ZipDirectoryContent(zipFile.FullName, directory.FullName);
                    // Going through UploadFile means the archive is skipped if the server already
                    // lists that name, and otherwise is sent under a temporary name and renamed.
                    UploadFile(zipFile, ftpList);
                }
            }
            else
            {
                Logger.Info("Inizio caricamento directory", LogParams.Add("Nome", directory.Name), null);
                string ftpDirectoryName = directory.Name;
                // A missing directory is created under a temporary name, so it appears under its
                // real name only after all its content has arrived. An existing one is entered and
                // only its missing files are added.
                if (!FtpUtils.ContainsDirectory(ftpList, directory.Name))
                {
                    Logger.Info("La directory sul server NON esiste => upload tramite directory .TMP", null, null);
                    ftpDirectoryName = outputProfile.GetFtpTemporaryUploadingName(directory.Name);
                    FtpUtils.RequireDirectory(ftp, ftpList, ftpDirectoryName);
                }
                else
                {
                    Logger.Info("La directory sul server esiste => continua upload", null, null);
                }
                ftp.ChangeDirectory(ftpDirectoryName);
                try
                {
                    UploadDirectoryContent(directory, outputProfile);
                }
                finally
                {
                    // Restores the parent directory even if the upload throws, keeping the
                    // caller's working directory consistent with its ftpList.
                    ftp.ChangeDirectory("..");
                }
                CheckStatus(true);
                // Names equal ignoring case mean the existing directory was used, so there is
                // nothing to rename.
                if (!string.Equals(ftpDirectoryName, directory.Name, StringComparison.OrdinalIgnoreCase))
                {
                    ftp.Rename(ftpDirectoryName, directory.Name);
                }
                Logger.Info("Directory caricata", LogParams.Add("Nome", directory.Name), null);
            }
        }

        private void UploadDirectoryContent(DirectoryInfoEx directory, OutputProfile outputProfile)
        {
            // Listed once per directory and passed down; this listing alone decides what already
            // exists.
            FileSystemItemCollection ftpList = ftp.GetList();
            ICollection<FileInfoEx> files = directory.GetFiles("*");
            if (files.Count > 0)
            {
                // Moves every .xml file to the end so it is uploaded after the other files of its
                // directory: a.xml, b.jpg becomes b.jpg, a.xml. ToList copies the matches first
                // because the collection is changed inside the loop.
                string[] extensions = new string[] { ".xml" };
                foreach (string extension in extensions)
                    foreach (FileInfoEx file in files.Where(x => x.Extension.Equals(extension, StringComparison.OrdinalIgnoreCase)).ToList())
                    {
                        files.Remove(file);
                        files.Add(file);
                    }
            }
            foreach (FileInfoEx file2 in files)
            {
                CheckStatus(true);
                if (!file2.Name.StartsWith("__"))
                {
                    if (!file2.IsSystem)
                    {
                        UploadFile(file2, ftpList);
                    }
                    else
                    {
                        Logger.Info("File di sistema non inviato", LogParams.Add("Nome", file2.Name), null);
                    }
                }
            }
            foreach (DirectoryInfoEx dir in directory.GetDirectories("*"))
            {
                CheckStatus(true);
                UploadDirectory(dir, ftpList, outputProfile);
            }
        }

        private void UploadFile(FileInfoEx file, FileSystemItemCollection ftpList)
        {
            // A file listed under its final name is not sent again, but its size in kilobytes
            // still counts toward progress.
            if (!FtpUtils.ContainsFile(ftpList, file.Name))
            {
                Logger.Info("Inizio caricamento file...", LogParams.Add("Nome", file.Name), null);
                string remoteName = file.GetTemporary(true).Name;
                // On resume, the remote length is credited and the local stream is positioned
                // there. For example, 2048 bytes already on the server of a 5000-byte file adds 2
                // KB and sends from offset 2048. If the remote part is not shorter, nothing is
                // sent and the file goes straight to the rename.
                if (canResume && FtpUtils.ContainsFile(ftpList, remoteName))
                {
                    long remoteSize = ftp.GetFileLength(remoteName);
                    if (remoteSize < file.Length)
                    {
                        IncrementProgressValue(Convert.ToInt32(remoteSize / 0x400L));
                        using (FileStream stream = File.OpenRead(file.FullName))
                        {
                            stream.Seek(remoteSize, SeekOrigin.Begin);
                            ftp.PutFile(stream, remoteName, remoteSize, -1L);
                        }
                    }
                }
                else
                {
                    ftp.PutFile(file.FullName, remoteName);
                }
                CheckStatus(true);
                ftp.Rename(remoteName, file.Name);
                Logger.Info("File caricato", LogParams.Add("Nome", file.Name), null);
            }
            else
            {
                Logger.Info("File già presente", LogParams.Add("Nome", file.Name), null);
                IncrementProgressValue(Convert.ToInt32(file.GetLength(FileSystemLengthUnit.Kilobytes)));
            }
        }

        private void WhenFtpTransferProgressChanged(object sender, TransferProgressChangedEventArgs e)
        {
            // When CheckStatus(false) returns true, the running transfer is aborted and the event
            // adds no progress.
            if(CheckStatus(false))
            {
                ftp.Abort();
                return;
            }
            // Only the change in whole kilobytes is added: after 3000 bytes newValue is 2, so 2 is
            // added; 1000 more bytes give 3, so 1 is added. Neither field is reset between files.
            bytesTransferred += e.BytesSinceLastEvent;
            int newValue = Convert.ToInt32(bytesTransferred / 0x400L);
            IncrementProgressValue(newValue - lastDiffValue);
            lastDiffValue = newValue;
        }
    }
}
