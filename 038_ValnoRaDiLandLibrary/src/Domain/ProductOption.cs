using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A choice offered on a product, a colour or a size, with its code and preview image.
    /// </summary>
    public abstract class ProductOption : PresentationItem
    {
        protected ProductOption(Session session)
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

        public string GetCodeOrName()
        {
            return Code.HasContent() ? Code : Name;
        }
    }
}
