using System.Runtime.Serialization;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// One priced product of the basket.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public class CalculatedOrderItem
    {
        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public int Quantity { get; set; }

        [DataMember]
        public int VariableQuantity { get; set; }

        [DataMember]
        public ItemPricing Pricing { get; set; }
    }
}
