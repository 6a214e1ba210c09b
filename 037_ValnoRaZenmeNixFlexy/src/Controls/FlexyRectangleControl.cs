/*
 * A page item control for a plain rectangle filled with a brush. It cannot be edited, opts out of
 * same-angle detection, and converts back to a rectangle page item that carries only its
 * background.
 */
using System.Windows;
using System.Windows.Media;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyRectangleControl : FlexyPageItemControl
    {
        public FlexyRectangleControl(Brush background)
        {
            this.DefaultStyleKey = typeof(FlexyRectangleControl);
            Background = background;
            // The template binds against the control itself.
            DataContext = this;
        }

        public override bool SupportsSameAngleDetection
        {
            get { return false; }
        }

        public override bool CanEdit()
        {
            return false;
        }

        public override FlexyPageItem ToFlexyPageItem(FlexyPage parent)
        {
            return new FlexyRectangle(parent) { Background = Background };
        }
    }
}
