/*
 * A templated control that shows up to three indicators, for same angle, same height and same
 * width, each driven by a Visibility dependency property that defaults to Collapsed. A caller
 * turns an indicator on by setting its property to Visible. The constructor makes the control its
 * own DataContext, so elements in its template can bind to these properties by path.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValnoRa.ZenmeNix.Flexy.Controls {
	public class FlexyMeasureIndicatorControl : Control {
        /// <summary>
        /// Each default is Collapsed, so a new control shows no indicator until one is set.
        /// </summary>
        public static readonly DependencyProperty SameAngleVisibilityProperty = DependencyProperty.Register("SameAngleVisibility", typeof(Visibility), typeof(FlexyMeasureIndicatorControl), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty SameHeightVisibilityProperty = DependencyProperty.Register("SameHeightVisibility", typeof(Visibility), typeof(FlexyMeasureIndicatorControl), new PropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty SameWidthVisibilityProperty = DependencyProperty.Register("SameWidthVisibility", typeof(Visibility), typeof(FlexyMeasureIndicatorControl), new PropertyMetadata(Visibility.Collapsed));
                
        public FlexyMeasureIndicatorControl() {
            // The default style keyed on this type supplies the template that displays the
            // indicators.
            DefaultStyleKey = typeof(FlexyMeasureIndicatorControl);
            DataContext = this;
        }

        public Visibility SameAngleVisibility {
            get { return (Visibility)GetValue(SameAngleVisibilityProperty); }
            set { SetValue(SameAngleVisibilityProperty, value); }
        }

        public Visibility SameHeightVisibility {
            get { return (Visibility)GetValue(SameHeightVisibilityProperty); }
            set { SetValue(SameHeightVisibilityProperty, value); }
        }

        public Visibility SameWidthVisibility {
            get { return (Visibility)GetValue(SameWidthVisibilityProperty); }
            set { SetValue(SameWidthVisibilityProperty, value); }
        }
	}

}
