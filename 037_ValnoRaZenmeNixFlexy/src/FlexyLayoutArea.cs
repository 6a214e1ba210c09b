namespace ValnoRa.ZenmeNix.Flexy
{
    using System.Windows;
    using System.Xml.Linq;

    using ValnoRa.ZenmeNix.Flexy.Controls;

    /// <summary>
    /// A page item with no visual form, since both conversions return null.
    /// </summary>
    public class FlexyLayoutArea : FlexyPageItem
    {
        /// <summary>
        /// The node argument is ignored, so nothing item-specific is loaded.
        /// </summary>
        public FlexyLayoutArea(FlexyPage parent, XElement node = null)
            : base(parent)
        {
        }

        #region Override FlexyPageItem

        /// <summary>
        /// Converts to designer element.
        /// </summary>
        /// <returns>A FlexyPageItemControl</returns>
        public override FlexyPageItemControl ToDesignerElement()
        {
            return null;
        }

        /// <summary>
        /// Converts the flexy page item to a WPF object.
        /// </summary>
        /// <param name="renderSize">Size of the render.</param>
        /// <param name="dpiX">The physical resolution along the x-axis, in dpi. The default value is 96.</param>
        /// <param name="dpiY">The physical resolution along the y-axis, in dpi. The default value is 96.</param>
        /// <returns>
        /// WPF Object
        /// </returns>
        public override FrameworkElement ToWpfElement(Size renderSize, int dpiX, int dpiY)
        {
            return null;
        }
        #endregion
    }
}
