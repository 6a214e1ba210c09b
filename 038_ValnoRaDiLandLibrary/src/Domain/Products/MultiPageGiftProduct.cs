using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// A gift of several pages, each previewed on its own background.
    /// </summary>
    public class MultiPageGiftProduct : CompositionProduct
    {
        public MultiPageGiftProduct(Session session)
            : base(session)
        {
        }

        [Exportable, NonPersistent]
        public int NumberOfPages
        {
            get { return GetCustomPropertyValue<int>("NumberOfPages", 1); }
            set { SetCustomPropertyValue("NumberOfPages", value); }
        }

        [Exportable, NonPersistent]
        public GadgetProductOrientation Orientation
        {
            get { return GetCustomPropertyValue<GadgetProductOrientation>("Orientation", GadgetProductOrientation.Free); }
            set { SetCustomPropertyValue("Orientation", value); }
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(NumberOfPages, NumberOfPages);
        }
    }
}
