using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A folder of media items. Its items are enumerated once, on first use, from EnumItems.
    /// </summary>
    public abstract class MediaGroup : MediaItem
    {
        private readonly ManualResetEvent itemsAdded = new ManualResetEvent(false);
        private List<MediaItem> items;

        protected MediaGroup(MediaGroup parent)
            : base(parent)
        {
        }

        public virtual string Description
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// True while a loader is still reading the group's items.
        /// </summary>
        public bool IsLoading { get; set; }

        /// <summary>
        /// True asks the control to count the ticked items again (RefreshProps).
        /// </summary>
        public bool HasToRefreshProps { get; set; }

        public IList<MediaItem> Items
        {
            get
            {
                this.AddItems();
                return this.items;
            }
        }

        /// <summary>
        /// Set once the group's items are read; reading it reads them.
        /// </summary>
        public WaitHandle ItemsAddedWaitHandle
        {
            get
            {
                this.AddItems();
                return this.itemsAdded;
            }
        }

        public int NoOfSelectedItems { get; set; }

        /// <summary>
        /// Reads the group's items now, when it has not yet.
        /// </summary>
        public void AddItems()
        {
            if (this.items == null)
            {
                this.items = this.EnumItems().ToList();
                this.itemsAdded.Set();
            }
        }

        /// <summary>
        /// True shows all the photos below the group at once instead of folder by folder.
        /// </summary>
        public virtual bool TryToPresentAllItems { get; set; }

        /// <summary>
        /// Every item below the group, groups included, depth first.
        /// </summary>
        public IEnumerable<MediaItem> GetAllItems()
        {
            foreach (MediaItem item in this.Items)
            {
                yield return item;
                var group = item as MediaGroup;
                if (group != null)
                {
                    foreach (MediaItem child in group.GetAllItems())
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// The filter that shows this group's own items.
        /// </summary>
        public virtual MediaFilter GetFilter()
        {
            return new MediaGroupMediaFilter(this);
        }

        /// <summary>
        /// A job that reads a slow source before the group is shown; null when none is needed.
        /// </summary>
        public virtual Job GetPreloadJob()
        {
            return null;
        }

        public virtual bool IsConnectedOrDefault()
        {
            return true;
        }

        /// <summary>
        /// Forgets the items so the next use enumerates them again.
        /// </summary>
        public void ReloadItems()
        {
            this.items = null;
            this.itemsAdded.Reset();
        }

        /// <summary>
        /// Counts the ticked items again (of the subgroups too, with recursive) and tells the
        /// bindings.
        /// </summary>
        public void RefreshProps(bool recursive)
        {
            this.NoOfSelectedItems = this.Items.Count(x => x.Checked && !(x is MediaGroup));
            if (recursive)
            {
                foreach (MediaGroup group in this.Items.OfType<MediaGroup>())
                {
                    group.RefreshProps(true);
                    this.NoOfSelectedItems += group.NoOfSelectedItems;
                }
            }

            this.HasToRefreshProps = false;
            this.OnPropertyChanged("NoOfSelectedItems");
        }

        protected abstract IEnumerable<MediaItem> EnumItems();
    }
}
