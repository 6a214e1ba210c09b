using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A size a product is offered in. The lab knows it by its code, the customer by its name.
    /// </summary>
    public class ProductSize : ProductOption
    {
        public ProductSize(Session session)
            : base(session)
        { }
    }
}
