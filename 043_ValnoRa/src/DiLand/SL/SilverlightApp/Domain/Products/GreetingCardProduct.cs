/*
 * Abstract base for greeting cards that raises the minimum order quantity and its step for two
 * duplex media sizes.
 */
using System.Windows;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain.Products
{
    public abstract class GreetingCardProduct : CompositionProduct
    {
        public GreetingCardProduct(ProductCategory c, string id, string name, int width, int height, string mediaSize)
            : base(c, id, name, width, height, mediaSize)
        {
            // "8x4D" orders start at 3 and rise in steps of 3, "8x6D" orders start at 2 and rise
            // in steps of 2; any other size keeps the 1 and 1 set by Product.
            if (mediaSize == "8x4D")
            {
                MinimumQuantity = QuantityIncrementationStep = 3;
            }
            else if (mediaSize == "8x6D")
            {
                MinimumQuantity = QuantityIncrementationStep = 2;
            }
        }
    }
}
