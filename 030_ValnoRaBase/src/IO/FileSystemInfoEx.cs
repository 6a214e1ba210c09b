#if SILVERLIGHT
using JeffWilcox.Utilities.Silverlight;
using System.Windows.Browser;
#endif
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace ValnoRa.Base.IO
{
#if SILVERLIGHT
    #region Abstract Classes

    public abstract class FileSystemInfoEx
    {
        public FileSystemInfoEx(String fullName)
        {
            FullName = fullName;
        }

        #region Abstracts

        public abstract FileAttributes Attributes { get; set; }
        public abstract Boolean Exists { get; }
        public abstract Double GetLength(FileSystemLengthUnit unit);
        public abstract void SafeDelete();


        #endregion Abstracts

        #region Properties

        public String Extension { get { return Path.GetExtension(FullName); } }
        public String FullName { get; protected set; }
        public String Name { get { return Path.GetFileName(FullName); } }
        public String NameWithoutExtension { get { return Path.GetFileNameWithoutExtension(FullName); } }
        public DirectoryInfoEx Parent
        {
            get
            {
                // Parent always creates the directory if it is missing, because isRequired is
                // true.
                return new DirectoryInfoEx(Path.GetDirectoryName(FullName), true);
            }
        }
        public String Root { get { return Path.GetPathRoot(FullName); } }

        #endregion Properties

        public String GetNameWithChangedExtension(String extension)
        {
            return Path.ChangeExtension(Name, extension);
        }
    }


    #endregion Abstract Classes
#endif

    #region DirectoryInfoEx

    [System.Diagnostics.DebuggerDisplay("Directory: {FullName}")]
    public class DirectoryInfoEx : FileSystemInfoEx
    {
        /// <summary>
        /// By default the constructor creates the directory on disk, so even building an instance
        /// has a side effect.
        /// </summary>
        public DirectoryInfoEx(String fullName, Boolean isRequired = true)
            : base(fullName)
        {
            if (isRequired)
            {
                Require();
            }
        }

        #region Properties

        public override FileAttributes Attributes
        {
            get { return new DirectoryInfo(FullName).Attributes; }
            set { new DirectoryInfo(FullName).Attributes = value; }
        }
        public override Boolean Exists { get { return Directory.Exists(FullName); } }

        /// <summary>
        /// True when the directory exists and holds at least one file or subdirectory.
        /// </summary>
        public Boolean HasContent()
        {
            return Exists && Directory.EnumerateFileSystemEntries(FullName).Any();
        }
        /// <summary>
        /// A working folder (named *.tmp) that may be deleted once it is no longer in use.
        /// </summary>
        public Boolean IsTemporaryDirectory
        {
            get { return Name.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase); }
        }
        public Boolean IsNetworkDirectory
        {
            get
            {
                return FullName.StartsWith(@"\\");
            }
        }

        #endregion Properties

        #region Copy

        public void CopyTo(String destinationDirectoryFullName)
        {
            // The destination and each subdirectory are created before anything is copied into
            // them, so empty folders are kept as well.
            var destination = new DirectoryInfoEx(destinationDirectoryFullName);
            foreach (var directory in GetDirectories("*"))
            {
                // Copy Directories, recursively.
                directory.CopyTo(destination.GetChildDirectory(directory.Name).FullName);
            }
            foreach (var file in GetFiles("*"))
            {
                // Existing files at the destination are overwritten.
                file.CopyTo(destination.GetChildFile(file.Name).FullName, true);
            }
        }

        public void MoveTo(String destinationFullName)
        {
            Directory.Move(FullName, destinationFullName);
        }

        #endregion Copy
    
        public Int32 CountFiles(Boolean includeSubDirs, String pattern = "*.*")
        {
            if (Exists)
            {
                // EnumerateFiles searches only the top level here; recursion into subdirectories
                // is done by hand below.
                var result = Directory.EnumerateFiles(FullName, pattern).Count();
                if (includeSubDirs)
                {
                    foreach (var subdir in GetDirectories("*"))
                    {
                        result += subdir.CountFiles(true, pattern);
                    }
                }
                return result;
            }

            return 0;
        }

        public DirectoryInfoEx GetChildDirectory(String name)
        {
            return GetChildDirectory(name, true);
        }

        public DirectoryInfoEx GetChildDirectory(String name, Boolean isRequired)
        {
            var group = Path.Combine(FullName, name);
            return new DirectoryInfoEx(group, isRequired);
        }

        public FileInfoEx GetChildFile(String name)
        {
            return new FileInfoEx(Path.Combine(FullName, name));
        }

        public ICollection<DirectoryInfoEx> GetDirectories(String searchPattern = "*")
        {
            return
                Directory
                .EnumerateDirectories(this.FullName, searchPattern)
                .Select(fileName => new DirectoryInfoEx(fileName))
                .ToList();
        }

        public FileInfoEx GetExistingOrUniqueChildFile(FileInfoEx externalFile)
        {
            FileInfoEx result = GetChildFile(externalFile.Name);

            // The existing child is reused only when its content hash matches. Otherwise a free
            // name is picked so nothing gets overwritten.
            if (result.Exists && result.Hash().Equals(externalFile.Hash(), StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }
            else
            {
                String newFilePath = Path.Combine(FullName, externalFile.Name);
                return new FileInfoEx(PathUtils.GetUniqueFileName(newFilePath));
            }
        }

        public FileInfoEx GetNewTemporaryChildFile()
        {
            return GetChildFile(Path.ChangeExtension(Path.GetRandomFileName(), ".tmp"));
        }

        public ICollection<FileInfoEx> GetFiles(String searchPattern = "*")
        {
            return
                Directory
                .EnumerateFiles(this.FullName, searchPattern)
                .Select(fileName => new FileInfoEx(fileName))
                .ToList();
        }

        public DirectoryInfoEx GetIncrementalNewChildDirectory(String nameFormat)
        {
            Int32 index = 0;
            String name;
            DirectoryInfoEx result;
            // Indices start at 1, so a nameFormat such as "New {0}" tries "New 1", "New 2" and so
            // on. The lookups are made with isRequired false so probing creates nothing, and only
            // the chosen name is created.
            do
            {
                index++;
                name = String.Format(nameFormat, index);
                result = GetChildDirectory(name, false);
            } while (result.Exists);
            result.Require();

            return result;
        }

        public override Double GetLength(FileSystemLengthUnit unit)
        {
            Double result = 0;

            foreach (var directory in GetDirectories("*"))
            {
                result += directory.GetLength(unit);
            }
            foreach (var file in GetFiles("*"))
            {
                result += file.GetLength(unit);
            }

            return result;
        }

        public DirectoryInfoEx GetUniqueChildDirectory(String name)
        {
            return new DirectoryInfoEx(
                PathUtils.GetUniqueDirectoryName(
                    Path.Combine(FullName, name)));
        }

        public FileInfoEx GetUniqueChildFile(String name)
        {
            return new FileInfoEx(
                PathUtils.GetUniqueFileName(
                    Path.Combine(FullName, name)));
        }

        public void Rename(String newName)
        {
            String newNameFullPath = Path.Combine(Parent.FullName, newName);

            Directory.Move(FullName, newNameFullPath);
            // FullName is updated only after the move succeeds, so a failed move leaves the
            // instance pointing at the old path.
            FullName = newNameFullPath;
        }

        public void Require()
        {
            DirectoryUtils.Require(FullName);
        }


        public override void SafeDelete()
        {
            DirectoryUtils.SafeDelete(FullName);
        }

        public void SafeDeleteContent()
        {
            if (Exists)
            {
                // Files are deleted before subdirectories; the directory itself is kept.
                foreach (var file in GetFiles("*"))
                {
                    file.SafeDelete();
                }
                foreach (var directory in GetDirectories("*"))
                {
                    directory.SafeDelete();
                }
            }
        }
    }

    #endregion DirectoryInfoEx

#if SILVERLIGHT
    #region FileInfoEx

    [System.Diagnostics.DebuggerDisplay("File: {FullName}")]
    public class FileInfoEx : FileSystemInfoEx
    {
        public FileInfoEx(String fullName)
            : base(fullName)
        {
        }

        #region Properties

        public override FileAttributes Attributes
        {
            get { return new FileInfo(FullName).Attributes; }
            set { new FileInfo(FullName).Attributes = value; }
        }
        public override Boolean Exists { get { return File.Exists(FullName); } }
        
        public Boolean IsLocked
        {
            get { return FileUtils.IsFileLocked(FullName); }
        }
        public Boolean IsReadOnly { get { return HasAttribute(FileAttributes.ReadOnly); } }
        public Boolean IsSystem { get { return HasAttribute(FileAttributes.System); } }
        public Boolean IsTemporary
        {
            get
            {
                return Extension.Equals(".tmp", StringComparison.OrdinalIgnoreCase);
            }
        }
        public Int64 Length
        {
            get
            {
                FileInfo fi = new FileInfo(FullName);
                return fi.Length;
            }
        }

        #endregion Properties

        #region Copy

        public void CopyThroughtTo(String destinationFullName)
        {
            FileInfoEx destination = new FileInfoEx(destinationFullName);
            // The copy goes to a ".tmp" sibling first and is then moved into place, so the
            // destination never holds a half-written file.
            FileInfoEx destinationTemporary = destination.GetTemporary();
            CopyTo(destinationTemporary.FullName, true);
            destinationTemporary.MoveTo(destinationFullName, true);
        }

        public void CopyTo(String destinationFullName, Boolean overwrite)
        {
            // The overwrite parameter is passed on to File.Copy.
            File.Copy(this.FullName, destinationFullName, overwrite);
        }

        #endregion Copy

        public Boolean EqualsByContent(String fileToCompareFullPath)
        {
            var file = new FileInfoEx(fileToCompareFullPath);
            return this.Hash().Equals(file.Hash(), StringComparison.OrdinalIgnoreCase);
        }

        public FileInfoEx GetFileWithChangedExtension(String extension)
        {
            String newFilePath = Path.ChangeExtension(FullName, extension);
            return new FileInfoEx(newFilePath);
        }

        public override Double GetLength(FileSystemLengthUnit unit)
        {
            Double fileSize = Convert.ToDouble(new FileInfo(FullName).Length);
            return IOUtils.ConvertBytesTo(fileSize, unit);
        }

        public FileInfoEx GetTemporary()
        {
            return GetFileWithChangedExtension(".tmp");
        }

        public Boolean HasAttribute(FileAttributes attr)
        {
            return (Attributes & attr) == attr;
        }

        public String Hash()
        {
            return FileUtils.Hash(FullName);
        }

        public void MoveTo(String destinationFullName, Boolean overwrite)
        {
            // Without overwrite, File.Move throws when the destination already exists.
            if (overwrite && File.Exists(destinationFullName))
            {
                FileUtils.SafeDeleteFile(destinationFullName);
            }
            File.Move(FullName, destinationFullName);
        }

        public String ReadAllText()
        {
            return File.ReadAllText(FullName);
        }

        public String ReadAllTextOrDefault(String defaultValue)
        {
            if (Exists)
            {
                return File.ReadAllText(FullName);
            }
            return defaultValue;
        }

        public override void SafeDelete()
        {
            FileUtils.SafeDeleteFile(FullName);
        }
    }

    #endregion FileInfoEx

    #region DirectoryUtils class

    public static class DirectoryUtils
    {
        public static void Require(String path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static void SafeDelete(String path)
        {
            if (Directory.Exists(path))
            {
                var info = new DirectoryInfo(path);
                info.Delete(true);
            }
        }
    }

    #endregion DirectoryUtils class


    #region FileUtils class

    public static class FileUtils
    {
        public static String Hash(String path)
        {
            using (Stream fileStream = File.OpenRead(path))
            {
                using (var md5 = new MD5CryptoServiceProvider())
                {
                    // The digest is rendered as 32 uppercase hex characters, two per byte; callers
                    // compare hashes case-insensitively.
                    Byte[] hash = md5.ComputeHash(fileStream);
                    StringBuilder result = new StringBuilder();
                    foreach (Byte b in hash)
                    {
                        result.Append(String.Format("{0:X2}", b));
                    }
                    return result.ToString();
                }
            }
        }

        public static Boolean IsFileLocked(String path)
        {
            Boolean result = false;
            FileStream stream = null;

            try
            {
                // An exclusive read-write open fails with an IOException while another handle is
                // open, and that failure is read as locked. Other exceptions, such as a missing
                // file, are not caught.
                stream = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                result = true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return result;
        }

        public static void SafeDeleteFile(String path)
        {
            // A path whose file name is "." is redirected to a ".DS_Store" file in the same
            // directory.
            if (Path.GetFileName(path) == ".")
            {
                path = Path.Combine(Path.GetDirectoryName(path), ".DS_Store");
            }
            var info = new System.IO.FileInfo(path);
            if (info.Exists)
            {
                info.Delete();
            }
        }

    }


    #endregion FileUtils class
#endif

    #region IOUtils Class


    public static class IOUtils
    {
        public static Double ConvertBytesTo(Double bytes, FileSystemLengthUnit unit)
        {
            if (unit == FileSystemLengthUnit.Bytes)
            {
                return bytes;
            }

            int pow = 0;
            switch (unit)
            {
                case FileSystemLengthUnit.KiloBytes:
                    pow = 1;
                    break;
                case FileSystemLengthUnit.MegaBytes:
                    pow = 2;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Units are binary: 1 KB is 1024 bytes, so 3,145,728 bytes is 3 MB. Any unit other
            // than Bytes, KiloBytes or MegaBytes throws NotSupportedException.
            return bytes / Math.Pow(1024, pow);
        }

        public static Double GetDiskFreeSpace(String root, FileSystemLengthUnit unit)
        {
            ulong FreeBytesAvailable;
            ulong TotalNumberOfBytes;
            ulong TotalNumberOfFreeBytes;

            // http://msdn.microsoft.com/en-us/library/aa364937(VS.85).aspx
            if (NativeMethods.GetDiskFreeSpaceEx(root, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes))
            {
                // This reports the free bytes available to the calling user, which can be less
                // than the total free bytes. If the native call fails, 0 is returned instead of an
                // error.
                return ConvertBytesTo(FreeBytesAvailable, unit);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The total size of the disk holding root, or 0 when the native call fails.
        /// </summary>
        public static Double GetDiskSpace(String root, FileSystemLengthUnit unit)
        {
            ulong FreeBytesAvailable;
            ulong TotalNumberOfBytes;
            ulong TotalNumberOfFreeBytes;

            if (NativeMethods.GetDiskFreeSpaceEx(root, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes))
            {
                return ConvertBytesTo(TotalNumberOfBytes, unit);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The drives that are ready, of the given types, or of any type when none is given.
        /// </summary>
        public static ICollection<DriveInfo> GetReadyDrives(params DriveType[] driveTypes)
        {
            return DriveInfo.GetDrives()
                .Where(drive => drive.IsReady && (driveTypes.Length == 0 || driveTypes.Contains(drive.DriveType)))
                .ToList();
        }
    }

    #endregion IOUtils Class
}
