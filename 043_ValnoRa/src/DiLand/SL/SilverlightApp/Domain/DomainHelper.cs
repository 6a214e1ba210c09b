using System.Windows;
using ValnoRa.Base;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    /// <summary>
    /// Rules the views ask of the domain objects.
    /// </summary>
    public static class DomainHelper
    {
        /// <summary>
        /// A frame suits a product of its own shape: their sides' ratios differ by less than 3%.
        /// </summary>
        public static bool IsValidProductFrame(Product product, ProductFrame frame)
        {
            return product != null && SizeUtils.HasSameRatio(new Size(frame.FrameWidth, frame.FrameHeight), new Size(product.Width, product.Height));
        }
    }
}
