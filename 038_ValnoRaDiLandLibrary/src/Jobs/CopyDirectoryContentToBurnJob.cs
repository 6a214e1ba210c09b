using System;
using System.IO;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Copies the content of a folder, keeping its subfolders. Given a folder name pattern and a
    /// disc size in megabytes, the files are shared out, in the order of their paths, among one
    /// folder per disc ("Disc_1", "Disc_2", ..., after the label when there is one): a disc is
    /// full when its next file would go over the size.
    /// </summary>
    public class CopyDirectoryContentToBurnJob : Job
    {
        private readonly DirectoryInfoEx sourceDirectory;

        private readonly DirectoryInfoEx destinationDirectory;

        private readonly string discLabel;

        private readonly string discDirectoryNamePattern;

        private readonly double discSpaceInMegaBytes;

        public CopyDirectoryContentToBurnJob(DirectoryInfoEx sourceDirectory, DirectoryInfoEx destinationDirectory)
            : this(sourceDirectory, destinationDirectory, null, null, 0)
        {
        }

        public CopyDirectoryContentToBurnJob(DirectoryInfoEx sourceDirectory, DirectoryInfoEx destinationRootDirectory, string discLabel, string discDirectoryNamePattern, double discSpaceInMegaBytes)
        {
            this.sourceDirectory = sourceDirectory;
            this.destinationDirectory = destinationRootDirectory;
            this.discLabel = discLabel;
            this.discDirectoryNamePattern = discDirectoryNamePattern;
            this.discSpaceInMegaBytes = discSpaceInMegaBytes;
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
            var files = Directory.GetFiles(sourceDirectory.FullName, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
            int disc = 1;
            double used = 0;
            for (int i = 0; i < files.Count; i++)
            {
                CheckStatus();
                var file = new FileInfoEx(files[i]);
                double size = file.GetLength(FileSystemLengthUnit.MegaBytes);
                if (discDirectoryNamePattern != null && used > 0 && used + size > discSpaceInMegaBytes)
                {
                    disc++;
                    used = 0;
                }
                used += size;
                string relativePath = files[i].Substring(sourceDirectory.FullName.Length).TrimStart('\\', '/');
                var target = new FileInfoEx(Path.Combine(GetDiscDirectory(disc), relativePath));
                new DirectoryInfoEx(Path.GetDirectoryName(target.FullName), true);
                file.CopyTo(target.FullName, true);
                ReportProgress(i + 1, files.Count);
            }
        }

        private string GetDiscDirectory(int disc)
        {
            if (discDirectoryNamePattern == null)
            {
                return destinationDirectory.FullName;
            }
            string name = string.Format(discDirectoryNamePattern, disc);
            return Path.Combine(destinationDirectory.FullName, StringUtils.HasContent(discLabel) ? discLabel + " " + name : name);
        }
    }
}
