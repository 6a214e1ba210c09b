using System.Runtime.Serialization;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// One product of a basket, with its quantity and variable quantity (pages).
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public class OrderItem
    {
        [DataMember]
        public string ProductCode { get; set; }

        [DataMember]
        public int Quantity { get; set; }

        [DataMember]
        public int VariableQuantity { get; set; }
    }
}
