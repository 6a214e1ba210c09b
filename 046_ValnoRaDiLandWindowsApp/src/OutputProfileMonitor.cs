using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.WindowsApp
{
    /// <summary>
    /// Remembers, per output profile channel, whether it can print now and whether its products
    /// are shown; VerifyOutputProfileChannels asks every channel again. A channel not verified yet
    /// counts as available and visible.
    /// </summary>
    public static class OutputProfileMonitor
    {
        private static readonly Dictionary<int, bool> Available = new Dictionary<int, bool>();
        private static readonly Dictionary<int, bool> Visible = new Dictionary<int, bool>();
        private static readonly object SyncObject = new object();

        public static bool IsOutputProfileChannelAvailable(int channelOid)
        {
            lock (SyncObject)
            {
                bool result;
                return !Available.TryGetValue(channelOid, out result) || result;
            }
        }

        public static bool IsOutputProfileChannelVisible(int channelOid)
        {
            lock (SyncObject)
            {
                bool result;
                return !Visible.TryGetValue(channelOid, out result) || result;
            }
        }

        public static void VerifyOutputProfileChannels()
        {
            using (var session = new Session())
            {
                foreach (OutputProfile profile in session.GetOutputProfiles())
                {
                    foreach (OutputProfileChannel channel in profile.Channels)
                    {
                        bool available = channel.IsAvailable();
                        bool visible = channel.IsVisibleInProductSelection();
                        lock (SyncObject)
                        {
                            Available[channel.Oid] = available;
                            Visible[channel.Oid] = visible;
                        }
                    }
                }
            }
        }
    }
}
