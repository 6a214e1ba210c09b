using System;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The prints an order needs from one channel of an output profile, and how many of them the
    /// profile can print now.
    /// </summary>
    public class OutputProfileRequiredPrintsItem
    {
        public OutputProfileRequiredPrintsItem(OutputProfileChannel channel)
        {
            Channel = channel;
            // Unlimited until the profile sets a limit.
            AvailablePrintsForThisLine = Int32.MaxValue;
        }

        public int AvailablePrintsForThisLine { get; set; }

        public OutputProfileChannel Channel { get; private set; }

        public int RequiredPrints { get; set; }
    }
}
