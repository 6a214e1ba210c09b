using System.Runtime.Serialization;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// The answer of PriceCalculation.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Xpress.Web.Api.Interface.DataContract")]
    public class ShoppingCartCalculationResult
    {
        [DataMember]
        public CalculatedOrder Order { get; set; }
    }
}
