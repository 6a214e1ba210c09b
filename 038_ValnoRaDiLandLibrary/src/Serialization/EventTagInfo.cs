using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Serialization
{
    /// <summary>
    /// A tag as published: its name and the ids of its photos.
    /// </summary>
    public class EventTagInfo
    {
        public EventTagInfo()
        {
            PhotoIds = new List<int>();
        }

        public string Name { get; set; }

        public List<int> PhotoIds { get; set; }
    }
}
