using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A cover a photo book or album is offered with. The lab knows it by its code, the customer by its name.
    /// </summary>
    public class ProductCover : PresentationItem
    {
        public ProductCover(Session session)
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
