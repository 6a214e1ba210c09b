using System.Runtime.Serialization;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// The price of one item (VAT included) and its VAT rate in percent.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public class ItemPricing
    {
        [DataMember]
        public decimal UnitPrice { get; set; }

        [DataMember]
        public decimal Price { get; set; }

        [DataMember]
        public decimal VatRate { get; set; }
    }
}
