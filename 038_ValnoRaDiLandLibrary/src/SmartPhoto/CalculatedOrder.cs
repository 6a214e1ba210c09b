using System.Runtime.Serialization;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// The priced basket: its items, totals, advantages and promotion.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public class CalculatedOrder
    {
        [DataMember]
        public CalculatedOrderItem[] Items { get; set; }

        [DataMember]
        public OrderPricing Pricing { get; set; }

        [DataMember]
        public AppliedAdvantage[] AppliedAdvantages { get; set; }

        [DataMember]
        public AppliedPromotion AppliedPromotion { get; set; }

        [DataMember]
        public string PromotionCodeErrorMessage { get; set; }
    }
}
