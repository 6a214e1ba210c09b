using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Where, in pixels of the page's image, a photo of the order is printed.
    /// </summary>
    public class GadgetProductPageOrderPagePosition : DomainObject
    {
        public GadgetProductPageOrderPagePosition(Session session)
            : base(session)
        { }

        [Association]
        public GadgetProductPage Page
        {
            get { return GetPropertyValue<GadgetProductPage>("Page"); }
            set { SetPropertyValue("Page", value); }
        }

        public int X
        {
            get { return GetPropertyValue<int>("X"); }
            set { SetPropertyValue("X", value); }
        }

        public int Y
        {
            get { return GetPropertyValue<int>("Y"); }
            set { SetPropertyValue("Y", value); }
        }

        public int Width
        {
            get { return GetPropertyValue<int>("Width"); }
            set { SetPropertyValue("Width", value); }
        }

        public int Height
        {
            get { return GetPropertyValue<int>("Height"); }
            set { SetPropertyValue("Height", value); }
        }
    }
}
