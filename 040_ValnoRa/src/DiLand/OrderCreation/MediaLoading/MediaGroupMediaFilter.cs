using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// Shows the items of a group (its folders and photos), as opening the folder shows them.
    /// </summary>
    public class MediaGroupMediaFilter : MediaFilter
    {
        public MediaGroupMediaFilter(MediaGroup mediaGroup)
        {
            this.MediaGroup = mediaGroup;
        }

        public MediaGroup MediaGroup { get; private set; }

        protected override ICollection<MediaItem> GetFilteredItemsInternal()
        {
            return this.MediaGroup.Items;
        }
    }
}
