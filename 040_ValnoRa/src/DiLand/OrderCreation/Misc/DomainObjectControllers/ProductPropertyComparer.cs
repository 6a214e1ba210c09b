using System.Collections;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    /// <summary>
    /// Sorts the properties of a product by their position.
    /// </summary>
    public class ProductPropertyComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            return ((ProductProperty)x).Position.CompareTo(((ProductProperty)y).Position);
        }
    }
}
