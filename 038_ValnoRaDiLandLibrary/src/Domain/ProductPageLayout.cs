using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A page layout offered in a layout group of a theme: how many horizontal and vertical
    /// photos it holds, its background and content, and the lab's code for it.
    /// </summary>
    public class ProductPageLayout : PresentationItem, IProductPageLayout
    {
        public ProductPageLayout(Session session)
            : base(session)
        { }

        public string Background
        {
            get { return GetPropertyValue<string>("Background"); }
            set { SetPropertyValue("Background", value); }
        }

        public string Content
        {
            get { return GetPropertyValue<string>("Content"); }
            set { SetPropertyValue("Content", value); }
        }

        public int HorizontalImages
        {
            get { return GetPropertyValue<int>("HorizontalImages"); }
            set { SetPropertyValue("HorizontalImages", value); }
        }

        public int NumberOfImages
        {
            get { return HorizontalImages + VerticalImages; }
        }

        public string ServerSideCode
        {
            get { return GetPropertyValue<string>("ServerSideCode"); }
            set { SetPropertyValue("ServerSideCode", value); }
        }

        public int VerticalImages
        {
            get { return GetPropertyValue<int>("VerticalImages"); }
            set { SetPropertyValue("VerticalImages", value); }
        }
    }
}
