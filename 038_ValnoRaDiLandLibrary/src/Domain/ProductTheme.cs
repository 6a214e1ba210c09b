using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A theme (style of pages) a product is offered with. The lab knows it by its code, the customer by its name.
    /// </summary>
    public class ProductTheme : PresentationItem
    {
        public ProductTheme(Session session)
            : base(session)
        { }

        [Exportable]
        public string Code
        {
            get { return GetPropertyValue<string>("Code"); }
            set { SetPropertyValue("Code", value); }
        }

        [Association, Aggregated]
        public XPCollection<ProductPageLayoutGroup> PageLayoutGroups
        {
            get { return GetCollection<ProductPageLayoutGroup>("PageLayoutGroups"); }
        }

        /// <summary>
        /// The code the lab's server knows the theme's graphics by.
        /// </summary>
        public string ServerSideCode
        {
            get { return GetPropertyValue<string>("ServerSideCode"); }
            set { SetPropertyValue("ServerSideCode", value); }
        }

        public string GetCodeOrName()
        {
            return Code.HasContent() ? Code : Name;
        }
    }
}
