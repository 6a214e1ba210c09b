using System.Windows.Controls;

namespace ValnoRa.DiLand.Library.Controls
{
    /// <summary>
    /// Shows a product's 3D model: the Viewport3D parsed from its model file.
    /// </summary>
    public class Full3DModelPreviewControl : UserControl
    {
        public Full3DModelPreviewControl(Viewport3D viewport)
        {
            Content = viewport;
        }
    }
}
