using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A page of a gadget product: its image and the positions on it where the order's photos are
    /// printed.
    /// </summary>
    public class GadgetProductPage : DomainObject
    {
        public GadgetProductPage(Session session)
            : base(session)
        { }

        [Association]
        public Product Product
        {
            get { return GetPropertyValue<Product>("Product"); }
            set { SetPropertyValue("Product", value); }
        }

        public GadgetProductPageType PageType
        {
            get { return GetPropertyValue<GadgetProductPageType>("PageType"); }
            set { SetPropertyValue("PageType", value); }
        }

        [DomainField("S_Config_Products_GadgetPages", DomainFieldType.GadgetProductPageImage)]
        public string Image
        {
            get { return GetPropertyValue<string>("Image"); }
            set { SetPropertyValue("Image", value); }
        }

        [Association]
        [Aggregated]
        public XPCollection<GadgetProductPageOrderPagePosition> OrderPagePositions
        {
            get { return GetCollection<GadgetProductPageOrderPagePosition>("OrderPagePositions"); }
        }

        public override string GetFields()
        {
            return "Image";
        }
    }
}
