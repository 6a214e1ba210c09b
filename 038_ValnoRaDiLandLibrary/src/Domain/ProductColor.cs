using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A colour a product is offered in. The lab knows it by its code, the customer by its name.
    /// </summary>
    public class ProductColor : ProductOption
    {
        public ProductColor(Session session)
            : base(session)
        { }

        [Exportable]
        public bool SupportsTextureOnly
        {
            get { return GetPropertyValue<bool>("SupportsTextureOnly"); }
            set { SetPropertyValue("SupportsTextureOnly", value); }
        }
    }
}
