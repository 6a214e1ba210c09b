using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Serialization
{
    /// <summary>
    /// The events file a server publishes for its slideshows: one entry per monitor.
    /// </summary>
    public class EventFileInfo
    {
        public EventFileInfo()
        {
            Monitors = new List<MonitorInfo>();
        }

        public List<MonitorInfo> Monitors { get; set; }
    }
}
