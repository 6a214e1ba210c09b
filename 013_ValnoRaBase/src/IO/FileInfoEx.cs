/*
 * Wraps a file path with attribute queries, content comparison, reading helpers and copy and move
 * operations, using FullName, Name, Extension and Parent from its base. Each property reads the
 * file system afresh through a new FileInfo, so no value is cached between calls. CopyThroughtTo
 * and GetTemporary rely on the parent's temporary-file factory and on SafeDelete to make room
 * before writing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValnoRa.Base.IO
{
    [System.Diagnostics.DebuggerDisplay("File: {FullName}")]
    public class FileInfoEx : FileSystemInfoEx
    {
        /// <summary>
        /// Static, so all instances share it: only one CopyThroughtTo runs at a time in the
        /// process.
        /// </summary>
        private static object copyThroughtToLocker = new object();

        public FileInfoEx(string fullName) : base(fullName) { }

        public override FileAttributes Attributes
        {
            get { return new FileInfo(this.FullName).Attributes; }
            set { new FileInfo(this.FullName).Attributes = value; }
        }

        public override bool Exists
        {
            // File.Exists is false when a directory, not a file, sits at this path.
            get { return File.Exists(this.FullName); }
        }

        public bool IsHidden
        {
            get { return this.HasAttribute(FileAttributes.Hidden); }
        }

        public bool IsLocked
        {
            get { return FileUtils.IsFileLocked(this.FullName); }
        }

        public bool IsReadOnly
        {
            get { return this.HasAttribute(FileAttributes.ReadOnly); }
        }

        public bool IsSystem
        {
            get { return this.HasAttribute(FileAttributes.System); }
        }

        public bool IsTemporary
        {
            // Decided by the extension alone, ignoring case, so ".TMP" also counts; content and
            // attributes are not examined.
            get { return this.Extension.Equals(".tmp", StringComparison.OrdinalIgnoreCase); }
        }

        public long Length
        {
            get { return new FileInfo(this.FullName).Length; }
        }

        public object Tag { get; set; }

        public void CopyIfDifferent(string destinationFullName)
        {
            // The copy is skipped when the destination already holds identical bytes, which leaves
            // it untouched; otherwise the destination is overwritten.
            if (File.Exists(destinationFullName) && FileUtils.FilesAreEqual(this.FullName, destinationFullName))
            {
                return;
            }

            this.CopyTo(destinationFullName, true);
        }

        public void CopyThroughtTo(string destinationFullName)
        {
            lock (copyThroughtToLocker)
            {
                // Deletes the destination, copies into a fresh temporary file in the destination's
                // folder, then moves that file into place, so the final name only ever receives a
                // complete copy.
                var destinationInfo = new FileInfoEx(destinationFullName);
                destinationInfo.SafeDelete();

                var temporaryFile = destinationInfo.GetNewTemporary();
                this.CopyTo(temporaryFile.FullName, true);
                
                temporaryFile.MoveTo(destinationFullName, true);
            }
        }

        public void CopyTo(string destinationFullName, bool overwrite)
        {
            File.Copy(this.FullName, destinationFullName, overwrite);
        }

        public bool EqualsByContent(string fileToCompareFullPath)
        {
            var fileToCompareInfo = new FileInfoEx(fileToCompareFullPath);
            // A cheap length check comes first, so the files are read and MD5-hashed only when
            // their lengths match; the hex comparison ignores case.
            if (this.Length != fileToCompareInfo.Length)
            {
                return false;
            }

            return this.Hash().Equals(fileToCompareInfo.Hash(), StringComparison.OrdinalIgnoreCase);
        }

        public FileInfoEx GetFileWithChangedExtension(string extension)
        {
            return new FileInfoEx(Path.ChangeExtension(this.FullName, extension));
        }

        public override double GetLength(FileSystemLengthUnit unit)
        {
            double length = Convert.ToDouble(new FileInfo(this.FullName).Length);
            return IOUtils.ConvertBytesTo(length, unit);
        }

        public FileInfoEx GetNewTemporary()
        {
            return this.Parent.GetNewTemporaryChildFile();
        }

        public string GetRelativePathUntilDirectoryName(string directoryName, bool includeFileName = false)
        {
            var path = string.Empty;

            var parent = this.Parent;
            // Climbs from the file's folder toward the root and prepends each folder name until it
            // reaches a folder named directoryName, which is excluded. The comparison is
            // case-sensitive. Example: C:\a\b\c\f.txt with "a" gives b\c, or b\c\f.txt with
            // includeFileName.
            while (parent.Name != directoryName)
            {
                path = Path.Combine(parent.Name, path);
                parent = parent.Parent;
            }

            if (includeFileName)
            {
                path = Path.Combine(path, this.Name);
            }

            return path;
        }

        public FileInfoEx GetTemporary(bool autoDelete = true)
        {
            // The same path with its extension replaced, e.g. report.xml becomes report.tmp; with
            // autoDelete, any existing file of that name is removed first.
            var fileIndo = this.GetFileWithChangedExtension(".tmp");
            if (autoDelete)
            {
                fileIndo.SafeDelete();
            }

            return fileIndo;
        }

        public bool HasAttribute(FileAttributes attr)
        {
            var attributes = this.Attributes;

            // True only when every bit of attr is set, so a combined flag needs all of its parts.
            return ((attributes & attr) == attr);
        }

        public bool HasContent()
        {
            return StringUtils.HasContent(this.ReadAllTextOrDefault(string.Empty));
        }

        public string Hash()
        {
            return FileUtils.Hash(this.FullName);
        }

        public void MoveTo(string destinationFullName, bool overwrite)
        {
            // File.Move refuses an existing destination, so with overwrite that file is deleted
            // first, with read-only cleared.
            if (overwrite && File.Exists(destinationFullName))
            {
                FileUtils.SafeDeleteFile(destinationFullName);
            }

            File.Move(this.FullName, destinationFullName);
        }

        public IList<string> ReadAllLinesOrEmpty()
        {
            if (!this.Exists)
            {
                return new List<string>();
            }

            return File.ReadAllLines(FullName);
        }

        public string ReadAllText()
        {
            return File.ReadAllText(FullName);
        }

        public string ReadAllTextOrDefault(string defaultValue)
        {
            if (!this.Exists)
            {
                return defaultValue;
            }

            return File.ReadAllText(this.FullName);
        }

        public override void SafeDelete()
        {
            FileUtils.SafeDeleteFile(this.FullName);
        }
    }
}
