using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Serialization
{
    /// <summary>
    /// A slideshow monitor (by its code, "*" for any) and the events it shows.
    /// </summary>
    public class MonitorInfo
    {
        public MonitorInfo()
        {
            Events = new List<EventInfo>();
        }

        public List<EventInfo> Events { get; set; }

        public string Name { get; set; }
    }
}
