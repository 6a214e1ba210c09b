using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Serialization
{
    /// <summary>
    /// An event as published: its folder, its photos and its tags.
    /// </summary>
    public class EventInfo
    {
        public EventInfo()
        {
            Photos = new List<EventPhotoInfo>();
            Category = new EventTagCategoryInfo();
        }

        public EventTagCategoryInfo Category { get; set; }

        public string DirectoryName { get; set; }

        public string Name { get; set; }

        public List<EventPhotoInfo> Photos { get; set; }
    }
}
