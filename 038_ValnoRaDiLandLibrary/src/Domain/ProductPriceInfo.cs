/*
 * Price figures for a product, made of a price, a fixed fee and a service fee, settable only
 * through the constructor; the parameterless constructor leaves all three at zero.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public class ProductPriceInfo
    {
        public ProductPriceInfo()
        {
        }

        public ProductPriceInfo(decimal price, decimal fixFee, decimal serviceFee)
        {
            Price = price;
            FixFee = fixFee;
            ServiceFee = serviceFee;
        }

        public decimal FixFee
        {
            get;
            private set;
        }

        public decimal Price
        {
            get;
            private set;
        }

        public decimal ServiceFee
        {
            get;
            private set;
        }
    }
}
