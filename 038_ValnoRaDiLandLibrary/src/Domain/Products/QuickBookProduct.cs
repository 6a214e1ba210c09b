using DevExpress.Xpo;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// A photo book laid out automatically from the photos: its internal pages and cover (single
    /// or double), the spine and the title on it, the photos per page.
    /// </summary>
    [CreableType("S_Config_Products_PhotoBook_SingularName")]
    public class QuickBookProduct : CompositionProduct
    {
        public QuickBookProduct(Session session)
            : base(session)
        {
        }

        [Exportable, NonPersistent]
        public double AdditionalCoverSizeInMm
        {
            get { return GetCustomPropertyValue<double>("AdditionalCoverSizeInMm", 0d); }
            set { SetCustomPropertyValue("AdditionalCoverSizeInMm", value); }
        }

        [Exportable, NonPersistent]
        public bool HasCoverPage
        {
            get { return GetCustomPropertyValue<bool>("HasCoverPage", true); }
            set { SetCustomPropertyValue("HasCoverPage", value); }
        }

        [Exportable, NonPersistent]
        public double InternalPageHeightInMm
        {
            get { return GetCustomPropertyValue<double>("InternalPageHeightInMm", 0d); }
            set { SetCustomPropertyValue("InternalPageHeightInMm", value); }
        }

        [Exportable, NonPersistent]
        public double InternalPageWidthInMm
        {
            get { return GetCustomPropertyValue<double>("InternalPageWidthInMm", 0d); }
            set { SetCustomPropertyValue("InternalPageWidthInMm", value); }
        }

        [Exportable, NonPersistent]
        public bool IsCoverPageDouble
        {
            get { return GetCustomPropertyValue<bool>("IsCoverPageDouble", false); }
            set { SetCustomPropertyValue("IsCoverPageDouble", value); }
        }

        [Exportable, NonPersistent]
        public bool IsInternalPageDouble
        {
            get { return GetCustomPropertyValue<bool>("IsInternalPageDouble", false); }
            set { SetCustomPropertyValue("IsInternalPageDouble", value); }
        }

        [Exportable, NonPersistent]
        public bool IsPageNumberingEnabled
        {
            get { return GetCustomPropertyValue<bool>("IsPageNumberingEnabled", false); }
            set { SetCustomPropertyValue("IsPageNumberingEnabled", value); }
        }

        [Exportable, NonPersistent]
        public int MaxNumberOfPages
        {
            get { return GetCustomPropertyValue<int>("MaxNumberOfPages", 0); }
            set { SetCustomPropertyValue("MaxNumberOfPages", value); }
        }

        [Exportable, NonPersistent]
        public int MaxNumberOfPhotosPerPage
        {
            get { return GetCustomPropertyValue<int>("MaxNumberOfPhotosPerPage", 0); }
            set { SetCustomPropertyValue("MaxNumberOfPhotosPerPage", value); }
        }

        [Exportable, NonPersistent]
        public int MinNumberOfPages
        {
            get { return GetCustomPropertyValue<int>("MinNumberOfPages", 0); }
            set { SetCustomPropertyValue("MinNumberOfPages", value); }
        }

        [Exportable, NonPersistent]
        public int MinNumberOfPhotosPerPage
        {
            get { return GetCustomPropertyValue<int>("MinNumberOfPhotosPerPage", 0); }
            set { SetCustomPropertyValue("MinNumberOfPhotosPerPage", value); }
        }

        [Exportable, NonPersistent]
        public QuickBookNumberOfPagesMode NumberOfPagesMode
        {
            get { return GetCustomPropertyValue<QuickBookNumberOfPagesMode>("NumberOfPagesMode", default(QuickBookNumberOfPagesMode)); }
            set { SetCustomPropertyValue("NumberOfPagesMode", value); }
        }

        [Exportable, NonPersistent]
        public double PagePaddingBottomInMm
        {
            get { return GetCustomPropertyValue<double>("PagePaddingBottomInMm", 0d); }
            set { SetCustomPropertyValue("PagePaddingBottomInMm", value); }
        }

        [Exportable, NonPersistent]
        public double PagePaddingLeftInMm
        {
            get { return GetCustomPropertyValue<double>("PagePaddingLeftInMm", 0d); }
            set { SetCustomPropertyValue("PagePaddingLeftInMm", value); }
        }

        [Exportable, NonPersistent]
        public double PagePaddingRightInMm
        {
            get { return GetCustomPropertyValue<double>("PagePaddingRightInMm", 0d); }
            set { SetCustomPropertyValue("PagePaddingRightInMm", value); }
        }

        [Exportable, NonPersistent]
        public double PagePaddingTopInMm
        {
            get { return GetCustomPropertyValue<double>("PagePaddingTopInMm", 0d); }
            set { SetCustomPropertyValue("PagePaddingTopInMm", value); }
        }

        [Exportable, NonPersistent]
        public QuickBookStyle QuickBookStyle
        {
            get { return GetCustomPropertyValue<QuickBookStyle>("QuickBookStyle", default(QuickBookStyle)); }
            set { SetCustomPropertyValue("QuickBookStyle", value); }
        }

        [Exportable, NonPersistent]
        public double SpineFixSizeInMm
        {
            get { return GetCustomPropertyValue<double>("SpineFixSizeInMm", 0d); }
            set { SetCustomPropertyValue("SpineFixSizeInMm", value); }
        }

        [Exportable, NonPersistent]
        public double SpineSizePerPageInMm
        {
            get { return GetCustomPropertyValue<double>("SpineSizePerPageInMm", 0d); }
            set { SetCustomPropertyValue("SpineSizePerPageInMm", value); }
        }

        [Exportable, NonPersistent]
        public double TextOnSpineSizeInMm
        {
            get { return GetCustomPropertyValue<double>("TextOnSpineSizeInMm", 0d); }
            set { SetCustomPropertyValue("TextOnSpineSizeInMm", value); }
        }

        [Exportable, NonPersistent]
        public bool TitleOnSpine
        {
            get { return GetCustomPropertyValue<bool>("TitleOnSpine", false); }
            set { SetCustomPropertyValue("TitleOnSpine", value); }
        }

        [Exportable, NonPersistent]
        public double TitleSizeInMm
        {
            get { return GetCustomPropertyValue<double>("TitleSizeInMm", 0d); }
            set { SetCustomPropertyValue("TitleSizeInMm", value); }
        }

        public double AdditionalCoverSize { get { return AdditionalCoverSizeInMm.ConvertMmToPx(); } }

        public double PagePaddingBottom { get { return PagePaddingBottomInMm.ConvertMmToPx(); } }

        public double PagePaddingLeft { get { return PagePaddingLeftInMm.ConvertMmToPx(); } }

        public double PagePaddingRight { get { return PagePaddingRightInMm.ConvertMmToPx(); } }

        public double PagePaddingTop { get { return PagePaddingTopInMm.ConvertMmToPx(); } }

        public double TextOnSpineSize { get { return TextOnSpineSizeInMm.ConvertMmToPx(); } }

        public double TitleSize { get { return TitleSizeInMm.ConvertMmToPx(); } }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(System.Math.Max(1, MinNumberOfPages), MaxNumberOfPages > 0 ? MaxNumberOfPages : int.MaxValue);
        }
    }
}
