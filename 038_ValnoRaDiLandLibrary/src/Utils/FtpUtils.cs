/*
 * Provides extension methods over a Rebex FTP listing. Two test whether a directory or a file name
 * is present, and one creates a directory only when the given listing lacks it.
 */
using System;
using System.IO;
using Rebex.IO;
using Rebex.Net;

namespace ValnoRa.DiLand.Library.Utils
{
    public static class FtpUtils
    {
        public static bool ContainsDirectory(this FileSystemItemCollection ftpList, string directoryName)
        {
            foreach (FileSystemItem item in ftpList)
            {
                // The comparison is ordinal and ignores case, so "Photos" matches "PHOTOS". The
                // IsDirectory test keeps a file of the same name from counting.
                if (item.IsDirectory && item.Name.Equals(directoryName,
                                                         StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        public static bool ContainsFile(this FileSystemItemCollection ftpList, string fileName)
        {
            foreach (FileSystemItem item in ftpList)
            {
                if (item.IsFile && item.Name.Equals(fileName, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        public static void RequireDirectory(this IFtp ftp, FileSystemItemCollection ftpList, string directoryName)
        {
            // Only the listing passed in decides. It must describe the directory CreateDirectory
            // acts on; otherwise an existing directory can look absent.
            if (!ContainsDirectory(ftpList, directoryName)) { ftp.CreateDirectory(directoryName); }
        }
    }
}
