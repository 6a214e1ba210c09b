/*
 * Creates a randomly named scratch directory under the user's temp folder on construction and
 * hands out randomly named children of it. Dispose deletes the directory through SafeDelete.
 */
using System;

namespace ValnoRa.Base.IO
{
    public class TemporaryContext : IDisposable
    {
        private readonly DirectoryInfoEx currentDirectory;

        public TemporaryContext()
        {
            var path = System.IO.Path.Combine(PathUtils.GetTempPath(), PathUtils.GetRandomFileName());
            currentDirectory = new DirectoryInfoEx(path, true);
        }

        public void Dispose()
        {
            // Errors while deleting are swallowed, so Dispose never throws and a leftover
            // directory goes unreported.
            try
            {
                currentDirectory.SafeDelete();
            }
            catch (Exception)
            {
            }
        }

        public DirectoryInfoEx GetDirectory()
        {
            var name = PathUtils.GetRandomFileName();
            return currentDirectory.GetChildDirectory(name, true);
        }

        public FileInfoEx GetFile()
        {
            var path = PathUtils.GetRandomFileName();
            return currentDirectory.GetChildFile(path);
        }
    }
}
