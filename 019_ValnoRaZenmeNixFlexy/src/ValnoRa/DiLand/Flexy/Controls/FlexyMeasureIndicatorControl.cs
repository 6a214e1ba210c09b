using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.Flexy;
using ValnoRa.DiLand.Flexy.Controls;

namespace ValnoRa.DiLand.Flexy.Controls
{
    /// <summary>
    /// Representa la información del impacto de medida en una FlexyCell
    /// </summary>
    public class FlexyMeasureIndicatorControl : Control
    {
        /// <summary>
        /// All three visibilities default to Collapsed, so a new indicator shows no marker until a
        /// caller sets one to Visible.
        /// </summary>
        public static readonly DependencyProperty SameAngleVisibilityProperty;
        public static readonly DependencyProperty SameHeightVisibilityProperty;
        public static readonly DependencyProperty SameWidthVisibilityProperty;

        /// <summary>
        /// Se la usa para establecer los valores de una propiedad de dependencia
        /// </summary>

        static FlexyMeasureIndicatorControl()
        {
            // Registered names must match the CLR wrapper names so bindings and XAML setters
            // resolve to these properties.
            SameAngleVisibilityProperty = DependencyProperty.Register("SameAngleVisibility", typeof(Visibility), typeof(FlexyMeasureIndicatorControl), new PropertyMetadata(Visibility.Collapsed));
            SameHeightVisibilityProperty = DependencyProperty.Register("SameHeightVisibility", typeof(Visibility), typeof(FlexyMeasureIndicatorControl), new PropertyMetadata(Visibility.Collapsed));
            SameWidthVisibilityProperty = DependencyProperty.Register("SameWidthVisibility", typeof(Visibility), typeof(FlexyMeasureIndicatorControl), new PropertyMetadata(Visibility.Collapsed));
            // Without this override the control would not pick up the default style keyed to its
            // own type, and it would render with no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyMeasureIndicatorControl), new FrameworkPropertyMetadata(typeof(FlexyMeasureIndicatorControl)));
        }

        /// <summary>
        /// Setting DataContext to itself lets the template bind to the visibility properties
        /// directly, but it replaces any DataContext inherited from the parent cell.
        /// </summary>
        public FlexyMeasureIndicatorControl()
        {
            // Enlazo el datacontext a mi mismo
            DataContext = this;
        }

        /// <summary>
        /// Propiedad que indica el estado del indicador una medida que define el ángulo
        /// </summary>
        public Visibility SameAngleVisibility
        {
            // GetValue reads the effective value, so a style or binding can drive the indicator
            // instead of the setter.
            get { return (Visibility)GetValue(SameAngleVisibilityProperty); }
            set { SetValue(SameAngleVisibilityProperty, value); }
        }

        /// <summary>
        /// Propiedad que indica el estado del indicador una medida que define la altura
        /// </summary>
        public Visibility SameHeightVisibility
        {
            get { return (Visibility)GetValue(SameHeightVisibilityProperty); }
            set { SetValue(SameHeightVisibilityProperty, value); }
        }

        /// <summary>
        /// Propiedad que indica el estado del indicador una medida que define el ancho
        /// </summary>
        public Visibility SameWidthVisibility
        {
            get { return (Visibility)GetValue(SameWidthVisibilityProperty); }
            set { SetValue(SameWidthVisibilityProperty, value); }
        }

    }
}
