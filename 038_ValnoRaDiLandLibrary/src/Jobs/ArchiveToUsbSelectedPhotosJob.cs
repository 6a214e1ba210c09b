/*
 * Copies the top-level contents of a source directory into a newly created, date-named folder
 * under the destination, reporting progress by bytes. OnExecute measures the total source size
 * first, then asks GetDirectory for the output folder. GetDirectory builds the name from today's
 * date and the optional archive name, appends a numeric suffix until the name is free, and creates
 * that folder. Each subdirectory is then copied, followed by each loose file, and the running byte
 * count is reported after every copy.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ArchiveToUsbSelectedPhotosJob : Job
    {
        /// <summary>
        /// Cartella di destinazione
        /// </summary>
        private readonly DirectoryInfoEx destinationDirectory;

        /// <summary>
        /// In genere l'archivio è composto da directory, cmq puo' contenere anche file vari.
        /// </summary>
        private readonly DirectoryInfoEx sourceDirectory;

        /// <summary>
        /// Nome da appendere alla data entro il nome della directory contenente il sorgente
        /// </summary>
        private readonly string archiveName;

        public ArchiveToUsbSelectedPhotosJob(DirectoryInfoEx sourceDirectory, DirectoryInfoEx destinationDirectory, string archiveName)
        {
            this.sourceDirectory = sourceDirectory;
            this.destinationDirectory = destinationDirectory;
            this.archiveName = archiveName;
        }

        public override bool CancellationSupported
        {
            get { return true; }
        }

        public override bool ProgressSupported
        {
            get { return true; }
        }

        protected override void OnExecute()
        {
            // The total is measured once, before any copy, so every progress report is bytes
            // copied so far against this fixed figure.
            double sourceBytesLength = this.sourceDirectory.GetLength(FileSystemLengthUnit.Bytes);
            double readBytes = 0;

            // This call creates the output folder, so it must run before any copy; it returns null
            // when destinationDirectory does not exist.
            var outputDirectory = GetDirectory();

            foreach (var directory in this.sourceDirectory.GetDirectories("*"))
            {
                // A whole subdirectory counts as one step: with a 100 MB source whose first
                // subdirectory holds 60 MB, the first report is 60 MB of 100 MB.
                readBytes += directory.GetLength(FileSystemLengthUnit.Bytes);

                var destinationDirectoryPath = outputDirectory.GetChildDirectory(directory.Name).FullName;
                directory.CopyTo(destinationDirectoryPath);

                this.ReportProgress((int)readBytes, (int)sourceBytesLength);
            }

            foreach (var file in this.sourceDirectory.GetFiles("*"))
            {
                readBytes += file.GetLength(FileSystemLengthUnit.Bytes);

                var destinationFilePath = outputDirectory.GetChildFile(file.Name).FullName;
                // The true argument lets a file with the same name already in the output folder be
                // overwritten.
                file.CopyTo(destinationFilePath, true);

                this.ReportProgress((int)readBytes, (int)sourceBytesLength);
            }
        }

        private DirectoryInfoEx GetDirectory()
        {
            if (this.destinationDirectory.Exists)
            {
                // The base name is today's date in yyyy-MM-dd form, followed by a space and
                // archiveName when one is given.
                var folderName = DateTime.Today.ToString("yyyy-MM-dd");

                if (!string.IsNullOrEmpty(this.archiveName))
                {
                    folderName = folderName + " " + this.archiveName;
                }

                string folderSuffix = string.Empty;
                int index = 0;

                // The probe tries the plain name first, then "_1", "_2" and so on, and creates the
                // first one that does not exist; if "<date> Trip" and "<date> Trip_1" exist, it
                // creates "<date> Trip_2".
                while(true)
                {
                    if (index > 0)
                    {
                        folderSuffix = "_" + index.ToString();
                    }

                    var fname = folderName + folderSuffix;
                    var tmpDir = this.destinationDirectory.GetChildDirectory(fname, false);

                    if (!tmpDir.Exists)
                    {
                        tmpDir.Require();
                        return tmpDir;
                    }

                    index++;
                }
                
            }

            return null;
        }
    }
}
