using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// The photos chosen for the order, narrowed to a product, a paper type and an order line when
    /// these are given; with includeUnassigned, photos of no order line are kept beside the line's.
    /// </summary>
    public class AllSelectedPhotosMediaFilter : MediaFilter
    {
        private readonly MediaLoader loader;
        private readonly Guid? orderLineGuid;
        private readonly PaperType? paperType;
        private readonly Product product;
        private readonly bool includeUnassigned;

        public AllSelectedPhotosMediaFilter(MediaLoader loader, Product product = null, PaperType? paperType = null, Guid? orderLineGuid = null, bool? includeUnassigned = null)
        {
            this.loader = loader;
            this.product = product;
            this.paperType = paperType;
            this.orderLineGuid = orderLineGuid;
            this.includeUnassigned = includeUnassigned == true;
        }

        protected override ICollection<MediaItem> GetFilteredItemsInternal()
        {
            IEnumerable<PhotoItem> photos = this.loader.Items.OfType<PhotoItem>().Where(x => x.Selected);
            if (this.product != null)
            {
                photos = photos.Where(x => x.Product == this.product);
            }

            if (this.paperType.HasValue)
            {
                photos = photos.Where(x => x.PaperType == this.paperType.Value);
            }

            if (this.orderLineGuid.HasValue && this.orderLineGuid.Value != Guid.Empty)
            {
                photos = photos.Where(x => x.CurrentOrderLineGuid == this.orderLineGuid.Value || (this.includeUnassigned && x.CurrentOrderLineGuid == Guid.Empty));
            }

            return photos.Cast<MediaItem>().ToList();
        }
    }
}
