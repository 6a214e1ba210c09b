/*
 * Supplies, by slideshow code, the orderable events and the photos of that slideshow.
 */
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain
{
    public interface IEventProvider
    {
        ICollection<IOrderableEvent> GetEvents(string slideshowCode);
        ICollection<OrderableEventPhoto> GetSlideshowPhotos(string slideshowCode);
    }
}
