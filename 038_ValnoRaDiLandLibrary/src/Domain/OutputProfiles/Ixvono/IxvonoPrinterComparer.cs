/*
 * Sorts printers by ascending PriorityInstalledMediaSizeKey, breaking ties by ascending
 * PriorityKey, and returns the plain difference of the compared keys.
 */
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono
{
    public class IxvonoPrinterComparer : IComparer<IxvonoPrinter>
    {
        public int Compare(IxvonoPrinter x, IxvonoPrinter y)
        {
            if (x.PriorityInstalledMediaSizeKey == y.PriorityInstalledMediaSizeKey)
                return x.PriorityKey - y.PriorityKey;
            return x.PriorityInstalledMediaSizeKey - y.PriorityInstalledMediaSizeKey;
        }
    }
}
