using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// A snap book made by the lab from its article codes: the book's, the cover's and an added
    /// page's.
    /// </summary>
    public class SnapBookProduct : CompositionProduct
    {
        public SnapBookProduct(Session session)
            : base(session)
        {
        }

        [Exportable, NonPersistent]
        public string ChannelCode
        {
            get { return GetCustomPropertyValue<string>("ChannelCode", null); }
            set { SetCustomPropertyValue("ChannelCode", value); }
        }

        [Exportable, NonPersistent]
        public string CoverChannelCode
        {
            get { return GetCustomPropertyValue<string>("CoverChannelCode", null); }
            set { SetCustomPropertyValue("CoverChannelCode", value); }
        }

        [Exportable, NonPersistent]
        public string PageChannelCode
        {
            get { return GetCustomPropertyValue<string>("PageChannelCode", null); }
            set { SetCustomPropertyValue("PageChannelCode", value); }
        }

        /// <summary>
        /// Codes left unset take the product's channel name (the book's code) and the book's code
        /// (cover and page).
        /// </summary>
        public void SetDefaultChannelCodes()
        {
            if (!ChannelCode.HasContent() && DefaultOutputProfileChannel != null)
            {
                ChannelCode = DefaultOutputProfileChannel.Name;
            }
            if (!CoverChannelCode.HasContent())
            {
                CoverChannelCode = ChannelCode;
            }
            if (!PageChannelCode.HasContent())
            {
                PageChannelCode = ChannelCode;
            }
        }
    }
}
