using System.Runtime.Serialization;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// An advantage the calculation applied.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public class AppliedAdvantage
    {
        [DataMember]
        public string AdvantageType { get; set; }

        [DataMember]
        public decimal Amount { get; set; }

        [DataMember]
        public string Code { get; set; }
    }
}
