using System.Windows.Controls;

namespace ValnoRa.DiLand.Library.Controls
{
    /// <summary>
    /// The area of a page its layout is drawn in.
    /// </summary>
    public class PageControl : ContentControl
    {
    }
}
