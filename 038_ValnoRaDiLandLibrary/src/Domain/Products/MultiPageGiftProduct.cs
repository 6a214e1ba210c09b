using DevExpress.Xpo;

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

        [Association, Aggregated]
        public XPCollection<MultiPageGiftProductPage> MultiPageGiftProductPages
        {
            get { return GetCollection<MultiPageGiftProductPage>("MultiPageGiftProductPages"); }
        }

        [Exportable, NonPersistent]
        public int NumberOfPages
        {
            get { return GetCustomPropertyValue<int>("NumberOfPages", 1); }
            set { SetCustomPropertyValue("NumberOfPages", value); }
        }

        [Exportable, NonPersistent]
        public ProductOrientation Orientation
        {
            get { return GetCustomPropertyValue<ProductOrientation>("Orientation", ProductOrientation.Horizontally); }
            set { SetCustomPropertyValue("Orientation", value); }
        }

        public override Range<int> GetRangeOfAvailablePagesPerOrderLine()
        {
            return new Range<int>(NumberOfPages, NumberOfPages);
        }
    }
}
