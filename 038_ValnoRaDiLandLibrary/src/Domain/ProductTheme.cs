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

        public string GetCodeOrName()
        {
            return Code.HasContent() ? Code : Name;
        }
    }
}
