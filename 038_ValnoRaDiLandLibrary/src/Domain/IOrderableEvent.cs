/*
 * Describes a named orderable event that returns its tags and slideshow photos.
 */
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain
{
    public interface IOrderableEvent
    {
        string Name { get; }
        ICollection<IOrderableEventTag> GetTags();
        ICollection<OrderableEventPhoto> GetSlideshowPhotos();
    }
}
