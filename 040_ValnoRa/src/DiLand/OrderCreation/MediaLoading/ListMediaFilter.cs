using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// Shows a given list of items.
    /// </summary>
    public class ListMediaFilter : MediaFilter
    {
        private readonly ICollection<MediaItem> items;

        public ListMediaFilter(ICollection<MediaItem> items)
        {
            this.items = items;
        }

        protected override ICollection<MediaItem> GetFilteredItemsInternal()
        {
            return this.items;
        }
    }
}
