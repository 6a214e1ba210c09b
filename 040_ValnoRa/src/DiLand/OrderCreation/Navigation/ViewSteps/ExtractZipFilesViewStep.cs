/*
 * Extracts every .zip file in a directory into that same directory as a relay job, and runs only
 * when at least one zip is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ExtractZipFilesViewStep : ExecuteRelayJobViewStep
    {
        private readonly DirectoryInfoEx directory;

        public ExtractZipFilesViewStep(DirectoryInfoEx directory)
        {
            this.directory = directory;
        }

        /// <summary>
        /// Display is true only for a count of one or more. A directory with no .zip files skips
        /// the step entirely.
        /// </summary>
        protected override bool Display()
        {
            return GetZipFiles().Count > 0;
        }

        protected override void OnExecute()
        {
            // The file list is read again here rather than reused from Display, so it reflects the
            // directory at run time. The zip files themselves are left in place.
            foreach (var file in GetZipFiles())
            {
                try
                {
                    ZipUtils.UnZip(file.FullName, directory.FullName, null);
                }
                catch (Exception ex)
                {
                    // A failed extraction is logged and the next archive is still tried.
                    Logger.Error(ex);
                }
            }
        }

        private List<FileInfoEx> GetZipFiles()
        {
            return directory.GetFiles("*.zip").ToList();
        }
    }
}
