/*
 * A button used inside page item adorners: it shows an icon loaded from the component's Images
 * folder by IconName. On a left press it forwards its CommandParameter, as a command id, to the
 * FlexyPageItemControl adorned by the enclosing FlexyPageItemAdornerControl. That control's
 * ExecuteCommand then runs the matching registered command. CircleVisibility is a plain dependency
 * property for the template to read.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValnoRa.Base;

namespace ValnoRa.ZenmeNix.Flexy.Controls {

    public class FlexyButtonControl : Button {
        public static readonly DependencyProperty CircleVisibilityProperty =
        DependencyProperty.Register("CircleVisibility", typeof(Visibility), typeof(FlexyButtonControl), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty IconNameProperty =
        DependencyProperty.Register("IconName", typeof(string), typeof(FlexyButtonControl), new PropertyMetadata(string.Empty));

        public FlexyButtonControl() {
            DefaultStyleKey = typeof(FlexyButtonControl);
            // Bindings without their own source inside the template resolve against the button
            // itself.
            DataContext = this;
        }

        public Visibility CircleVisibility {
            get { return (Visibility)GetValue(CircleVisibilityProperty); }
            set { SetValue(CircleVisibilityProperty, value); }
        }

        public ImageSource Icon {
            get {
                // Built anew from the current IconName on every read; it is not a dependency
                // property, so nothing tells bindings when IconName changes.
                var imageUri = new Uri(string.Format("/ValnoRa.ZenmeNix.Flexy.SL;component/Images/{0}", IconName), UriKind.RelativeOrAbsolute);
                return new System.Windows.Media.Imaging.BitmapImage(imageUri);
            }
        }

        public string IconName {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            // The base Button handler marks the press handled; clearing Handled again lets the
            // event keep routing to ancestors.
            e.Handled = false;
            if (this.CommandParameter != null) {
                var adorner = WindowsUtils.FindAncestor<FlexyPageItemAdornerControl>(this);
                if (adorner != null && adorner.AdornedElement != null && adorner.AdornedElement is FlexyPageItemControl) {
                    var control = adorner.AdornedElement as FlexyPageItemControl;
                    control.ExecuteCommand(this.CommandParameter.ToString());
                }
            }
        }
    }
}
