using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// A DalvoVik calendar: months per page, with or without a cover, landscape or portrait.
    /// </summary>
    [CreableType("S_Config_Products_Calendar_SingularName")]
    public class DalvoVikCalendarProduct : CompositionProduct
    {
        public DalvoVikCalendarProduct(Session session)
            : base(session)
        {
        }

        [Exportable, NonPersistent]
        public bool IncludeCover
        {
            get { return GetCustomPropertyValue<bool>("IncludeCover", false); }
            set { SetCustomPropertyValue("IncludeCover", value); }
        }

        [Exportable, NonPersistent]
        public int MonthsPerPage
        {
            get { return GetCustomPropertyValue<int>("MonthsPerPage", 1); }
            set { SetCustomPropertyValue("MonthsPerPage", value); }
        }

        [Exportable, NonPersistent]
        public ProductOrientation Orientation
        {
            get { return GetCustomPropertyValue<ProductOrientation>("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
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
        public double SpiralBindingSizeInMm
        {
            get { return GetCustomPropertyValue<double>("SpiralBindingSizeInMm", 0d); }
            set { SetCustomPropertyValue("SpiralBindingSizeInMm", value); }
        }

        /// <summary>
        /// One page per MonthsPerPage months of the year, and the cover.
        /// </summary>
        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            int pages = 12 / System.Math.Max(1, MonthsPerPage) + (IncludeCover ? 1 : 0);
            return new Range<int>(pages, pages);
        }
    }
}
