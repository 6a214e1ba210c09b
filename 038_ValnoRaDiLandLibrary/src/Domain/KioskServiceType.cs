using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A service the kiosk offers with an order (express, ...), at a price added to the order.
    /// </summary>
    public class KioskServiceType : PresentationItem
    {
        public KioskServiceType(Session session)
            : base(session)
        { }

        [Exportable]
        public decimal AdditionalPrice
        {
            get { return GetPropertyValue<decimal>("AdditionalPrice"); }
            set { SetPropertyValue("AdditionalPrice", value); }
        }
    }
}
