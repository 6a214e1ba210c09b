/*
 * Describes an event tag with a name, a WPF ImageSource icon and its own photo collection.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace ValnoRa.DiLand.Library.Domain
{
    public interface IOrderableEventTag
    {
        string Name { get; }
        ImageSource Icon { get; }

        ICollection<OrderableEventPhoto> GetPhotos();
    }
}
