/*
 * Adorner that reuses all of the base control's drag behaviour but picks its own default style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValnoRa.DiLand.Flexy.Controls {
    public class FlexyGenericAdornerControl : FlexyPageItemAdornerControl {

        public FlexyGenericAdornerControl(FlexyEditPageMode editPageMode, FrameworkElement adornedElement)
            : base(editPageMode, adornedElement) {
            // Replaces the key the base constructor set, so the theme style keyed by this type
            // applies instead.
            this.DefaultStyleKey = typeof(FlexyGenericAdornerControl);
        }
    }
}
