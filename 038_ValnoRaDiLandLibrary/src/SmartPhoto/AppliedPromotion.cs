using System.Runtime.Serialization;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// The promotion the calculation applied.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public class AppliedPromotion
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PromotionId { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string PromotionCode { get; set; }

        [DataMember]
        public string CampaignType { get; set; }

        [DataMember]
        public string Campaign { get; set; }

        [DataMember]
        public string InvoicingMethod { get; set; }

        [DataMember]
        public string Target { get; set; }
    }
}
