using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A colour a product is offered in. The lab knows it by its code, the customer by its name.
    /// </summary>
    public class ProductColor : PresentationItem
    {
        public ProductColor(Session session)
            : base(session)
        { }

        [Exportable]
        public string Code
        {
            get { return GetPropertyValue<string>("Code"); }
            set { SetPropertyValue("Code", value); }
        }

        [Exportable(FileInFolder = "Resources")]
        public string PreviewImage
        {
            get { return GetPropertyValue<string>("PreviewImage"); }
            set { SetPropertyValue("PreviewImage", value); }
        }

        [Exportable]
        public bool SupportsTextureOnly
        {
            get { return GetPropertyValue<bool>("SupportsTextureOnly"); }
            set { SetPropertyValue("SupportsTextureOnly", value); }
        }

        public string GetCodeOrName()
        {
            return Code.HasContent() ? Code : Name;
        }
    }
}
