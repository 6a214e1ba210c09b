using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ValnoRa.DiLand.Library.SmartPhoto
{
    /// <summary>
    /// The SOAP client of the order service, with the operations the program calls.
    /// </summary>
    public class OrderServiceClient : ClientBase<IOrderService>
    {
        public OrderServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public ProductPrice[] GetPricelist(Guid pointOfSaleId)
        {
            return Channel.GetPricelist(pointOfSaleId);
        }

        public ShoppingCartCalculationResult PriceCalculation(Guid pointOfSaleId, ShoppingCart basket)
        {
            return Channel.PriceCalculation(pointOfSaleId, basket);
        }
    }
}
