using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// One layout group of a theme's pages (its LayoutGroupId) with the page layouts the customer
    /// can choose for it.
    /// </summary>
    public class ProductPageLayoutGroup : DomainObject
    {
        public ProductPageLayoutGroup(Session session)
            : base(session)
        { }

        public string Group
        {
            get { return GetPropertyValue<string>("Group"); }
            set { SetPropertyValue("Group", value); }
        }

        public PresentationCategory PageLayoutPresentationCategory
        {
            get { return GetPropertyValue<PresentationCategory>("PageLayoutPresentationCategory"); }
            set { SetPropertyValue("PageLayoutPresentationCategory", value); }
        }

        [Association]
        public ProductTheme Theme
        {
            get { return GetPropertyValue<ProductTheme>("Theme"); }
            set { SetPropertyValue("Theme", value); }
        }
    }
}
