using System;
using System.Runtime.Serialization;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// The basket sent for a price calculation.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public class ShoppingCart
    {
        [DataMember]
        public Guid AccountId { get; set; }

        [DataMember]
        public OrderItem[] Items { get; set; }

        [DataMember]
        public string PromotionCode { get; set; }
    }
}
