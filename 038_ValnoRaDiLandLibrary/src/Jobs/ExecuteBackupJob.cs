/*
 * Backs up a repository directory tree into a destination directory, copying only what changed.
 * OnExecute makes sure the destination exists and then calls CopyFiles on the root. CopyFiles
 * handles the files of each directory first, then recurses into each subdirectory, paired with the
 * same-named child of the destination. A file is copied only when its destination copy is missing
 * or has a different last write time.
 */
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using System;
using System.Windows;
using Rebex.Net;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Helpers;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ExecuteBackupJob : Job
    {
        private readonly DirectoryInfoEx destinationDirectory;
        private readonly DirectoryInfoEx repositoryDirectory;

        public ExecuteBackupJob(string repositoryDirectory, string destinationDirectory)
        {
            this.repositoryDirectory = new DirectoryInfoEx(repositoryDirectory, false);
            this.destinationDirectory = new DirectoryInfoEx(destinationDirectory, false);
        }

        /// <summary>
        /// Any failure outside the per-file handler, such as preparing the destination or listing a
        /// directory, is logged and ends the run without rethrowing.
        /// </summary>
        protected override void OnExecute()
        {
            try
            {
                destinationDirectory.Require();

                CopyFiles(repositoryDirectory, destinationDirectory);
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }

        private void CopyFiles(DirectoryInfoEx sourceDir, DirectoryInfoEx destDir)
        {
            CheckStatus();
            foreach (var sourceFile in sourceDir.GetFiles("*"))
            {
                CheckStatus();
                try
                {
                    // System files are skipped. An error on one file is logged and the loop goes
                    // on to the next file.
                    if (!sourceFile.IsSystem)
                    {
                        var destFile = destDir.GetChildFile(sourceFile.Name);
                        // Any difference in last write time triggers a copy, whether the
                        // destination is older or newer. Size and content are not compared.
                        if (!destFile.Exists || (new FileInfo(destFile.FullName).LastWriteTime != new FileInfo(sourceFile.FullName).LastWriteTime))
                        {
                            sourceFile.CopyTo(destFile.FullName, true);
                        }                        
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            foreach (var sourceSubDir in sourceDir.GetDirectories("*"))
            {
                CheckStatus();
                CopyFiles(sourceSubDir, destDir.GetChildDirectory(sourceSubDir.Name));
            }
        }
    }
}
