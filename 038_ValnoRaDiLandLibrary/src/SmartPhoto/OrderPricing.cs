using System.Runtime.Serialization;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// The order totals and costs (VAT included), with their discounts and VAT rates.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public class OrderPricing
    {
        [DataMember]
        public decimal StartupPrice { get; set; }

        [DataMember]
        public decimal StartupDiscount { get; set; }

        [DataMember]
        public decimal StartupVatRate { get; set; }

        [DataMember]
        public decimal ShipmentPrice { get; set; }

        [DataMember]
        public decimal ShipmentDiscount { get; set; }

        [DataMember]
        public decimal ShipmentVatRate { get; set; }

        [DataMember]
        public decimal HandlingPrice { get; set; }

        [DataMember]
        public decimal HandlingDiscount { get; set; }

        [DataMember]
        public decimal HandlingVatRate { get; set; }

        [DataMember]
        public decimal TotalPrice { get; set; }

        [DataMember]
        public decimal TotalVAT { get; set; }

        [DataMember]
        public decimal TotalDiscount { get; set; }

        [DataMember]
        public decimal SubTotalDiscount { get; set; }
    }
}
