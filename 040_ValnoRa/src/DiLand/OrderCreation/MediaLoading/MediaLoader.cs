using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Workers;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// Reads the items of media groups into one list and generates their thumbnails on its own
    /// threads, the items asked for by OptimizeItems first. A loader with no threads generates the
    /// thumbnails at once, on the caller's thread.
    /// </summary>
    public class MediaLoader : AsyncProcessor<Action>
    {
        private readonly List<MediaItem> items = new List<MediaItem>();
        private readonly object itemsSyncObject = new object();
        private readonly int noOfThreads;

        public MediaLoader(int noOfThreads = 1)
            : base(noOfThreads)
        {
            this.noOfThreads = noOfThreads;
            this.Logger = LogManager.GetNullLogger();
        }

        /// <summary>
        /// A copy of every item read so far, groups included.
        /// </summary>
        public IList<MediaItem> Items
        {
            get
            {
                lock (this.itemsSyncObject)
                {
                    return this.items.ToList();
                }
            }
        }

        /// <summary>
        /// The filter that shows the group of the last session.
        /// </summary>
        public MediaFilter Root { get; private set; }

        /// <summary>
        /// Adds the group's items to the loader; selected marks the photos among them as chosen
        /// for the order. A virtual session only shows the group: its items are not added to the
        /// loader's list.
        /// </summary>
        public void BeginSession(MediaGroup group, bool selected = false, bool asVirtual = false)
        {
            this.Root = group.GetFilter();
            List<MediaItem> newItems = group.GetAllItems().ToList();
            foreach (PhotoItem photo in newItems.OfType<PhotoItem>())
            {
                photo.Selected = selected;
            }

            if (!asVirtual)
            {
                lock (this.itemsSyncObject)
                {
                    this.items.AddRange(newItems.Where(x => !this.items.Contains(x)));
                }
            }

            this.Load(newItems);
        }

        /// <summary>
        /// Adds one item read elsewhere (a copy of a photo) and loads it.
        /// </summary>
        public void AddItem(MediaItem item)
        {
            lock (this.itemsSyncObject)
            {
                this.items.Add(item);
            }

            this.Load(new[] { item });
        }

        public void Clear()
        {
            this.ClearPendingOperations();
            lock (this.itemsSyncObject)
            {
                this.items.Clear();
            }
        }

        /// <summary>
        /// Puts better thumbnails of the given photos ahead of the queued work.
        /// </summary>
        public void OptimizeItems(IEnumerable<MediaItem> itemsToOptimize)
        {
            this.Generate(itemsToOptimize.OfType<PhotoItem>().Cast<MediaItem>().ToList(), x => ((PhotoItem)x).GenerateBetterThumb(), true);
        }

        public void OptimizeSingleItem(MediaItem item)
        {
            this.OptimizeItems(new[] { item });
        }

        public void Remove(MediaItem item)
        {
            lock (this.itemsSyncObject)
            {
                this.items.Remove(item);
            }
        }

        /// <summary>
        /// What is done to each item read, in the loader's threads: photos get their thumbnail.
        /// </summary>
        protected virtual void AddLoadActions(Action<Action<MediaItem>> add)
        {
            add(item =>
                {
                    if (item is PhotoItem)
                    {
                        item.GenerateThumbnail();
                    }
                });
        }

        protected override void Process(Action item)
        {
            item();
        }

        private void Generate(ICollection<MediaItem> itemsToGenerate, Action<MediaItem> generate, bool first = false)
        {
            var actions = itemsToGenerate.Select(x => (Action)(() => this.SafeGenerate(x, generate))).ToArray();
            if (this.noOfThreads == 0)
            {
                foreach (Action action in actions)
                {
                    action();
                }
            }
            else if (first)
            {
                this.PriorityEnqueue(actions);
            }
            else
            {
                this.Enqueue(actions);
            }
        }

        /// <summary>
        /// Runs the load actions on each item, in the loader's threads.
        /// </summary>
        private void Load(ICollection<MediaItem> itemsToLoad)
        {
            var loadActions = new List<Action<MediaItem>>();
            this.AddLoadActions(loadActions.Add);
            this.Generate(itemsToLoad, x => loadActions.ForEach(load => load(x)));
        }

        private void SafeGenerate(MediaItem item, Action<MediaItem> generate)
        {
            try
            {
                generate(item);
            }
            catch (Exception e)
            {
                LogManager.GenericLogger.Error("Thumbnail of " + item.Name, e);
            }
        }
    }
}
