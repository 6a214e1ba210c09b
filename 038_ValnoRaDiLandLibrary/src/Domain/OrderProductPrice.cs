using System;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A price an outside price service worked out for one product of an order; it overrides the
    /// price list for the order line with the same product, paper type and line guid.
    /// </summary>
    public class OrderProductPrice : DomainObject
    {
        public OrderProductPrice(Session session)
            : base(session)
        { }

        /// <summary>
        /// What is left of the discounted price while the lines are priced one by one; negative
        /// until the pricing starts.
        /// </summary>
        [NonPersistent]
        public decimal RemainingPriceToUse { get; set; } = -1;

        public Guid CurrentOrderLineGuid
        {
            get { return GetPropertyValue<Guid>("CurrentOrderLineGuid"); }
            set { SetPropertyValue("CurrentOrderLineGuid", value); }
        }

        public decimal Discount
        {
            get { return GetPropertyValue<decimal>("Discount"); }
            set { SetPropertyValue("Discount", value); }
        }

        public decimal FixFee
        {
            get { return GetPropertyValue<decimal>("FixFee"); }
            set { SetPropertyValue("FixFee", value); }
        }

        public int NumberOfPages
        {
            get { return GetPropertyValue<int>("NumberOfPages"); }
            set { SetPropertyValue("NumberOfPages", value); }
        }

        [Association]
        public Order Order
        {
            get { return GetPropertyValue<Order>("Order"); }
            set { SetPropertyValue("Order", value); }
        }

        public PaperType PaperType
        {
            get { return GetPropertyValue<PaperType>("PaperType"); }
            set { SetPropertyValue("PaperType", value); }
        }

        public decimal Price
        {
            get { return GetPropertyValue<decimal>("Price"); }
            set { SetPropertyValue("Price", value); }
        }

        public Product Product
        {
            get { return GetPropertyValue<Product>("Product"); }
            set { SetPropertyValue("Product", value); }
        }

        public int Quantity
        {
            get { return GetPropertyValue<int>("Quantity"); }
            set { SetPropertyValue("Quantity", value); }
        }

        public decimal ServiceFee
        {
            get { return GetPropertyValue<decimal>("ServiceFee"); }
            set { SetPropertyValue("ServiceFee", value); }
        }

        public decimal UnitPrice
        {
            get { return GetPropertyValue<decimal>("UnitPrice"); }
            set { SetPropertyValue("UnitPrice", value); }
        }

        public decimal VatRate
        {
            get { return GetPropertyValue<decimal>("VatRate"); }
            set { SetPropertyValue("VatRate", value); }
        }
    }
}
