using System.Collections;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    /// <summary>
    /// Sorts output profile channels by name, numbers by their value ("Channel 2" before
    /// "Channel 10").
    /// </summary>
    public class AlphanumOutputProfileChannelComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return AlphanumNameComparer.CompareStrings(((OutputProfileChannel)x).Name, ((OutputProfileChannel)y).Name);
        }
    }
}
