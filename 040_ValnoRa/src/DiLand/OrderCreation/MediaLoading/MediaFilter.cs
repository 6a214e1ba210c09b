using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// What a media control shows: the filtered items, folders first, then by position.
    /// </summary>
    public abstract class MediaFilter
    {
        public ICollection<MediaItem> GetFilteredItems()
        {
            return this.GetFilteredItemsInternal()
                .Where(x => x.Visible)
                .OrderBy(x => x.SystemPosition)
                .ThenBy(x => x.Position)
                .ToList();
        }

        protected abstract ICollection<MediaItem> GetFilteredItemsInternal();
    }
}
