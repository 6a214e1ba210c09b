using System;

namespace ValnoRa.DiLand.Library.Serialization
{
    /// <summary>
    /// A photo as published: its id, name, folder and sort key.
    /// </summary>
    public class EventPhotoInfo
    {
        public string Directory { get; set; }

        public Guid GlobalUniqueId { get; set; }

        public string Name { get; set; }

        public int Oid { get; set; }

        public string SortId { get; set; }
    }
}
