using System.Runtime.Serialization;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// A product's price in the order service's price list.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public class ProductPrice
    {
        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public decimal Price { get; set; }
    }
}
