using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Serialization
{
    /// <summary>
    /// A family of tags as published.
    /// </summary>
    public class EventTagFamilyInfo
    {
        public EventTagFamilyInfo()
        {
            Tags = new List<EventTagInfo>();
        }

        public string Name { get; set; }

        public List<EventTagInfo> Tags { get; set; }
    }
}
