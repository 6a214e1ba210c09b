using System.Collections.Generic;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;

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
        public double CoverFlipSizeInMm
        {
            get { return GetCustomPropertyValue<double>("CoverFlipSizeInMm", 0d); }
            set { SetCustomPropertyValue("CoverFlipSizeInMm", value); }
        }

        [Exportable, NonPersistent]
        public double CoverImageHeightInMm
        {
            get { return GetCustomPropertyValue<double>("CoverImageHeightInMm", 0d); }
            set { SetCustomPropertyValue("CoverImageHeightInMm", value); }
        }

        [Exportable, NonPersistent]
        public double CoverImageWidthInMm
        {
            get { return GetCustomPropertyValue<double>("CoverImageWidthInMm", 0d); }
            set { SetCustomPropertyValue("CoverImageWidthInMm", value); }
        }

        [Exportable, NonPersistent]
        public double CoverImageXInMm
        {
            get { return GetCustomPropertyValue<double>("CoverImageXInMm", 0d); }
            set { SetCustomPropertyValue("CoverImageXInMm", value); }
        }

        [Exportable, NonPersistent]
        public double CoverImageYInMm
        {
            get { return GetCustomPropertyValue<double>("CoverImageYInMm", 0d); }
            set { SetCustomPropertyValue("CoverImageYInMm", value); }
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

        /// <summary>
        /// At most MaxNumberOfPhotosPerPage photos a page; one when it is not set.
        /// </summary>
        public int ComputedMaxNumberOfPhotosPerPage { get { return MaxNumberOfPhotosPerPage > 0 ? MaxNumberOfPhotosPerPage : 1; } }

        public int ComputedMinNumberOfPhotosPerPage { get { return System.Math.Min(System.Math.Max(1, MinNumberOfPhotosPerPage), ComputedMaxNumberOfPhotosPerPage); } }

        public double CoverFlipSize { get { return CoverFlipSizeInMm.ConvertMmToPx(); } }

        public double CoverImageHeight { get { return CoverImageHeightInMm.ConvertMmToPx(); } }

        public double CoverImageWidth { get { return CoverImageWidthInMm.ConvertMmToPx(); } }

        public double CoverImageX { get { return CoverImageXInMm.ConvertMmToPx(); } }

        public double CoverImageY { get { return CoverImageYInMm.ConvertMmToPx(); } }

        public double PagePaddingBottom { get { return PagePaddingBottomInMm.ConvertMmToPx(); } }

        public double PagePaddingLeft { get { return PagePaddingLeftInMm.ConvertMmToPx(); } }

        public double PagePaddingRight { get { return PagePaddingRightInMm.ConvertMmToPx(); } }

        public double PagePaddingTop { get { return PagePaddingTopInMm.ConvertMmToPx(); } }

        public double TextOnSpineSize { get { return TextOnSpineSizeInMm.ConvertMmToPx(); } }

        public double TitleSize { get { return TitleSizeInMm.ConvertMmToPx(); } }

        /// <summary>
        /// The front of the cover, where its photos go: right of the spine, inside the flap and
        /// the padding (the whole cover when it is single).
        /// </summary>
        public FlexyRect GetCoverLayoutArea(int numberOfPages)
        {
            Size size = GetPageSizeByPagePosition(0, numberOfPages);
            var area = new Rect(0, 0, size.Width, size.Height);
            if (IsCoverPageDouble)
            {
                double spine = GetSpineSizeByNumberOfPages(numberOfPages);
                area = new Rect((size.Width + spine) / 2, CoverFlipSize, (size.Width - spine) / 2 - CoverFlipSize, size.Height - CoverFlipSize * 2);
            }
            area = new Rect(area.X + PagePaddingLeft, area.Y + PagePaddingTop,
                System.Math.Max(0, area.Width - PagePaddingLeft - PagePaddingRight), System.Math.Max(0, area.Height - PagePaddingTop - PagePaddingBottom));
            return new FlexyRect(area);
        }

        /// <summary>
        /// The creasing lines of the cover, as the Ixvono channel that prints it sets them (none
        /// on other channels).
        /// </summary>
        public QuickBookCreaseConfiguration GetCreaseConfiguration()
        {
            var channel = DefaultOutputProfileChannel as OutputProfiles.Ixvono.IxvonoOutputProfileChannel;
            if (channel == null)
            {
                return new QuickBookCreaseConfiguration { CreasePosOfCreaseLine = new int[0] };
            }
            return new QuickBookCreaseConfiguration
            {
                CreaseNumOfCreaseLine = channel.CreaseNumOfCreaseLine,
                CreasePosOfCreaseLine = channel.CreasePosOfCreaseLineArray,
                CreaseNumOfPerPos = channel.CreaseNumOfPerPos,
                CreasePitchOfPerPos = channel.CreasePitchOfPerPos
            };
        }

        /// <summary>
        /// The left page of a double page (the whole area of a single one).
        /// </summary>
        public FlexyRect GetLeftPageLayoutArea(FlexyRect area)
        {
            return IsInternalPageDouble ? new FlexyRect(area.X, area.Y, area.Width / 2, area.Height) : area;
        }

        /// <summary>
        /// The cover (0, its spine as wide as numberOfPages ask) or an internal page: the internal
        /// page size when set, else the channel's; double pages are twice as wide, the cover adds
        /// the spine, the flaps and the additional size on every side.
        /// </summary>
        public Size GetPageSizeByPagePosition(int position, int numberOfPages = 0)
        {
            Size page = InternalPageWidthInMm > 0 && InternalPageHeightInMm > 0
                ? new Size(InternalPageWidthInMm.ConvertMmToPx(), InternalPageHeightInMm.ConvertMmToPx())
                : GetPageSize(null, 1);
            if (position != 0 || !HasCoverPage)
            {
                return IsInternalPageDouble ? new Size(page.Width * 2, page.Height) : page;
            }
            if (!IsCoverPageDouble)
            {
                return new Size(page.Width + AdditionalCoverSize * 2, page.Height + AdditionalCoverSize * 2);
            }
            return new Size(page.Width * 2 + GetSpineSizeByNumberOfPages(numberOfPages) + (CoverFlipSize + AdditionalCoverSize) * 2,
                page.Height + (CoverFlipSize + AdditionalCoverSize) * 2);
        }

        public FlexyRect GetRightPageLayoutArea(FlexyRect area)
        {
            return IsInternalPageDouble ? new FlexyRect(area.X + area.Width / 2, area.Y, area.Width - area.Width / 2, area.Height) : area;
        }

        /// <summary>
        /// The spine: its fixed size and its size per page.
        /// </summary>
        public double GetSpineSizeByNumberOfPages(int numberOfPages)
        {
            return (SpineFixSizeInMm + SpineSizePerPageInMm * numberOfPages).ConvertMmToPx();
        }

        /// <summary>
        /// The book is laid out by its own job: its pages, cover and spine from the photos (or
        /// the theme's model), as the line's composition.
        /// </summary>
        public override ValnoRa.Base.Jobs.Job GetCreatePagesJob(OrderLine orderLine, int numberOfPages, IProductPageLayout fixedLayout, Jobs.CompositionPreparationMode compositionMode)
        {
            return new Jobs.PrepareQuickBookOrderPagesJob(this, orderLine);
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(System.Math.Max(1, MinNumberOfPages), MaxNumberOfPages > 0 ? MaxNumberOfPages : int.MaxValue);
        }

        /// <summary>
        /// The numbers of pages, in the product's range, that take the photos with between the
        /// least and the most photos a page, in ascending order.
        /// </summary>
        public List<int> GetQuickBookPages(int numberOfPhotos)
        {
            var range = GetRangeOfAvailablePagesPerOrderLine();
            var pages = new List<int>();
            for (int n = range.Minimum; n <= range.Maximum && n * ComputedMinNumberOfPhotosPerPage <= numberOfPhotos; n++)
            {
                if (n * ComputedMaxNumberOfPhotosPerPage >= numberOfPhotos)
                    pages.Add(n);
            }
            return pages;
        }
    }
}
