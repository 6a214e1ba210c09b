/*
 * Wraps the application's user isolated-storage store and serialises every call through one static
 * lock, so all instances share SyncObject. Reads copy the whole file into a MemoryStream while the
 * lock is held, so the returned stream outlives both the lock and the file handle. Writes either
 * copy a caller's stream or hand the open file stream to a callback. Current is a static slot for
 * a shared instance, which callers assign themselves.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.IsolatedStorage;

namespace ValnoRa.Base.IO
{
    public class SafeIsolatedStorage : IDisposable
    {
        /// <summary>
        /// Static, so the lock covers every instance and any outside code that takes it, not only
        /// this object.
        /// </summary>
        public static readonly object SyncObject = new object();

        private readonly IsolatedStorageFile store;

        #region costruttori
        public SafeIsolatedStorage()
        {
            // Each instance opens its own store here and releases it in Dispose.
            this.store = IsolatedStorageFile.GetUserStoreForApplication();
        }
        #endregion

        /// <summary>
        /// This class never assigns it, so it stays null until some caller does.
        /// </summary>
        public static SafeIsolatedStorage Current
        {
            get;
            set;
        }

        #region proprieta'
        public long AvailableFreeSpace 
        {
            get
            {
                lock (SyncObject)
                {
                    return this.store.AvailableFreeSpace;
                }
            }
        }

        public long Quota
        {
            get
            {
                lock (SyncObject)
                {
                    return this.store.Quota;
                }
            }
        }

        public long UsedSize
        {
            get
            {
                lock (SyncObject)
                {
                    return this.store.UsedSize;
                }
            }
        }

        #endregion

        #region metodi disponibili
        public bool FileExists(string path)
        {
            lock (SyncObject)
            {
                return this.store.FileExists(path);
            }
        }

        public bool DirectoryExists(string path)
        {
            lock (SyncObject)
            {
                return this.store.DirectoryExists(path);
            }
        }

        public void DeleteFile(string path)
        {
            lock (SyncObject)
            {
                this.store.DeleteFile(path);
            }
        }

        public void DeleteDirectory(string path)
        {
            lock (SyncObject)
            {
                this.store.DeleteDirectory(path);   
            }
        }

        public void CreateDirectory(string path)
        {
            lock (SyncObject)
            {
                this.store.CreateDirectory(path);
            }
        }

        public void CopyFile(string sourceFileName, string destinationFileName, bool overwrite = true)
        {
            lock (SyncObject)
            {
                this.store.CopyFile(sourceFileName, destinationFileName, overwrite);
            }
        }

        public DateTimeOffset GetCreationTime(string path)
        {
            lock (SyncObject)
            {
                return this.store.GetCreationTime(path);
            }
        }

        public DateTimeOffset GetLastAccessTime(string path)
        {
            lock (SyncObject)
            {
                return this.store.GetLastAccessTime(path);
            }
        }

        public DateTimeOffset GetLastWriteTime(string path)
        {
            lock (SyncObject)
            {
                return this.store.GetLastWriteTime(path);
            }
        }

        public void MoveFile(string sourceFileName, string destinationFileName)
        {
            lock (SyncObject)
            {
                this.store.MoveFile(sourceFileName, destinationFileName);
            }
        }

        public void MoveDirectory(string sourceFileName, string destinationFileName)
        {
            lock (SyncObject)
            {
                this.store.MoveDirectory(sourceFileName, destinationFileName);
            }
        }

        public string[] GetDirectoryNames(string searchPattern)
        {
            lock (SyncObject)
            {
                return this.store.GetDirectoryNames(searchPattern);
            }
        }

        public string[] GetFileNames(string searchPattern)
        {
            lock (SyncObject)
            {
                return this.store.GetFileNames(searchPattern);
            }
        }

        /// <summary>
        /// Returns the store's answer on whether the quota was raised, and holds the shared lock
        /// for the whole call.
        /// </summary>
        public bool IncreaseQuotaTo(Int64 newQuotaSize)
        {
            lock (SyncObject)
            {
                return this.store.IncreaseQuotaTo(newQuotaSize);
            }
        }

        /// <summary>
        /// Reads the whole file into memory just to learn its length, so the cost grows with file
        /// size. The lock is taken inside Read.
        /// </summary>
        public long GetFileLength(string path)
        {
            using (var stream = Read(path))
            {
                return stream.Length;
            }
        }

        /// <summary>
        /// Copies the file into a new MemoryStream under the lock and rewinds it to the start. The
        /// caller owns the returned stream and must dispose it. Because the file is opened with
        /// FileMode.Open, a missing file throws from OpenFile.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification="L'oggetto viene disposed all'esterno di Read")]
        public Stream Read(string path)
        {
            lock (SyncObject)
            {
                var result = new MemoryStream();

                using (var stream = this.store.OpenFile(path, FileMode.Open, FileAccess.Read))
                {
                    stream.CopyTo(result);
                }

                if (result.CanSeek)
                {
                    result.Seek(0, SeekOrigin.Begin);
                }

                return result;
            }
        }

        /// <summary>
        /// A seekable input is rewound before copying, so its whole content is written rather than
        /// only what follows the current position. It is rewound again afterwards so the caller can
        /// reuse it. A non-seekable input is copied from wherever it stands. FileMode.Create
        /// replaces any existing file.
        /// </summary>
        public void Write(string path, Stream input)
        {
            lock (SyncObject)
            {
                if (input.CanSeek)
                {
                    input.Seek(0, System.IO.SeekOrigin.Begin);
                }

                using (var stream = this.store.OpenFile(path, FileMode.Create, FileAccess.Write))
                {
                    input.CopyTo(stream);
                }

                if (input.CanSeek)
                {
                    input.Seek(0, System.IO.SeekOrigin.Begin);
                }
            }
        }

        /// <summary>
        /// The callback writes straight into the open file stream while the shared lock is held, so
        /// every other storage call waits until it returns. The stream is closed once the callback
        /// returns, so the callback must not keep it.
        /// </summary>
        public void Write(string path, Action<Stream> writeStreamToFile)
        {
            lock (SyncObject)
            {
                using (var stream = this.store.OpenFile(path, FileMode.Create, FileAccess.Write))
                {
                    writeStreamToFile(stream);
                }
            }
        }

        #endregion

        #region distruttori
        /// <summary>
        /// Takes the lock so the store is not released while another call is still using it.
        /// </summary>
        public void Dispose()
        {
            lock (SyncObject)
            {
                if (this.store != null)
                {
                    this.store.Dispose();
                }
            }
        }
        #endregion
    }
}
