using System.Collections.Generic;
using System.IO;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A folder of an event: the list of its accepted files is read once per program run and kept
    /// in memory for the event, so later orders of the event open it without listing the disk.
    /// </summary>
    public class CachedDrariNooryMediaGroup : DrariNooryMediaGroup
    {
        private static readonly Dictionary<string, List<FileInfo>> Cache = new Dictionary<string, List<FileInfo>>();

        private readonly string eventDirectory;

        public CachedDrariNooryMediaGroup(Order order, string eventDirectory, string path, DrariNooryMediaGroupAcceptor acceptor, MediaGroup parent = null)
            : base(order, path, acceptor, parent)
        {
            this.eventDirectory = eventDirectory;
        }

        protected override MediaGroup CreateGroup(string path, int position)
        {
            return new CachedDrariNooryMediaGroup(this.order, this.eventDirectory, path, this.acceptor, this) { SystemPosition = 0, Position = position };
        }

        protected override IEnumerable<FileInfo> GetAcceptedFiles(DirectoryInfo folder, DrariNooryMediaGroupAcceptor fileAcceptor)
        {
            lock (Cache)
            {
                List<FileInfo> files;
                string key = this.eventDirectory + "|" + folder.FullName;
                if (!Cache.TryGetValue(key, out files))
                {
                    files = new List<FileInfo>(base.GetAcceptedFiles(folder, fileAcceptor));
                    Cache.Add(key, files);
                }

                return files;
            }
        }
    }
}
