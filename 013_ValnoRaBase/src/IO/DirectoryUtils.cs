/*
 * Directory helpers: an existence check with a time limit, a recursive create-if-missing, a delete
 * that first clears attributes across the whole tree, and a bulk protect/unprotect. The bulk
 * operation hands each file below a directory to FileUtils.ProtectOrUnprotect in parallel and logs
 * failures instead of throwing them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using ValnoRa.Base.Logging;

namespace ValnoRa.Base.IO
{
    public static class DirectoryUtils
    {
        private static object protectUnprotectLocker = new object();

        public static bool Exists(string path)
        {
            var timeout = TimeSpan.FromSeconds(1);

            // The check runs on a pool task and the call waits at most one second; if the check is
            // slower, false is returned and the task keeps running unobserved.
            var existenceCheckTask = Task.Factory.StartNew(() => Directory.Exists(path));
            return (existenceCheckTask.Wait(timeout) && existenceCheckTask.Result);
        }

        public static void ProtectOrUnprotect(this string directoryFullPath, bool apply)
        {
            try
            {
                // The static lock lets only one directory be processed at a time in the process.
                // Files inside it are still handled concurrently, and one file's exception is
                // logged without stopping the others.
                lock (protectUnprotectLocker)
                {
                    var files = Directory.GetFiles(directoryFullPath, "*.*", SearchOption.AllDirectories).Distinct().ToList();
                    Parallel.ForEach(files, (filePath) =>
                    {
                        try
                        {
                            FileUtils.ProtectOrUnprotect(filePath, apply);
                        }
                        catch (Exception x)
                        {
                            LogManager.GenericLogger.Error(x);
                        }
                    });
                }
            }
            catch (Exception x)
            {
                LogManager.GenericLogger.Error(x);
            }
        }

        public static void Require(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static void SafeDelete(string path)
        {
            if (Directory.Exists(path))
            {
                var directory = new DirectoryInfo(path)
                {
                    Attributes = FileAttributes.Normal
                };

                // Every entry below the root is set to Normal attributes first, so read-only files
                // or folders don't make the recursive Delete fail.
                var fileSystemInfos = directory.GetFileSystemInfos("*", SearchOption.AllDirectories);
                foreach (var info in fileSystemInfos)
                {
                    info.Attributes = FileAttributes.Normal;
                }

                directory.Delete(true);
            }
        }
    }
}
