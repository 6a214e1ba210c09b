using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Serialization
{
    /// <summary>
    /// A group of an event's tags, with its sub-groups.
    /// </summary>
    public class EventTagCategoryInfo
    {
        public EventTagCategoryInfo()
        {
            Tags = new List<EventTagInfo>();
            Categories = new List<EventTagCategoryInfo>();
        }

        public List<EventTagCategoryInfo> Categories { get; set; }

        public string Name { get; set; }

        public List<EventTagInfo> Tags { get; set; }
    }
}
