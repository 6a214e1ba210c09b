using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// Every photo the loader has read, whatever its folder.
    /// </summary>
    public class AllPhotosMediaFilter : MediaFilter
    {
        private readonly MediaLoader loader;

        public AllPhotosMediaFilter(MediaLoader loader)
        {
            this.loader = loader;
        }

        protected override ICollection<MediaItem> GetFilteredItemsInternal()
        {
            return this.loader.Items.OfType<PhotoItem>().Cast<MediaItem>().ToList();
        }
    }
}
