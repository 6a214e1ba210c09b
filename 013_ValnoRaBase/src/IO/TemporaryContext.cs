/*
 * Provides a disposable scratch area: a randomly named directory under the configured temp path
 * hands out random or named child files and directories, and Dispose deletes it recursively,
 * logging rather than throwing on failure.
 */
using ValnoRa.Base.Logging;

using System;
using System.IO;

namespace ValnoRa.Base.IO
{
    public class TemporaryContext : IDisposable
    {
        private readonly DirectoryInfoEx currentDirectory;

        public TemporaryContext()
        {
            var temporaryContextPath = Path.Combine(PathUtils.GetTempPath(), Path.GetRandomFileName());
            this.currentDirectory = new DirectoryInfoEx(temporaryContextPath, true);
        }

        public void Dispose()
        {
            try
            {
                // Everything handed out lives inside this directory, so deleting it removes all of
                // it at once.
                this.currentDirectory.SafeDelete();
            }
            catch (Exception x)
            {
                var logger = LogManager.GetLogger(this, LoggerInformation.InformationsAndErrors);
                logger.Error(x);
            }
        }

        public DirectoryInfoEx GetDirectory()
        {
            var directoryName = Path.GetRandomFileName();
            return this.currentDirectory.GetChildDirectory(directoryName, true);
        }

        public FileInfoEx GetFile(string name = null)
        {
            name = name ?? Path.GetRandomFileName();
            return this.currentDirectory.GetChildFile(name);
        }
    }
}
