/*
 * Declares a templated photo item control that looks up its default style by its own type. Its
 * preview mouse-down override only calls the base handler.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public class PhotoItemControl : Control
    {
        static PhotoItemControl() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PhotoItemControl), new FrameworkPropertyMetadata(typeof(PhotoItemControl)));
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseDown(e);
        }
    }
}
