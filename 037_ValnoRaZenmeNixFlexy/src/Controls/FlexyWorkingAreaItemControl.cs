/*
 * A templated tile holding arbitrary content and a format string; the working area sets Format and
 * stores the data info in Tag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyWorkingAreaItemControl : FlexyControl
    {
        /// <summary>
        /// The template presents this value.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof (FlexyWorkingAreaItemControl), new PropertyMetadata(null));

        public FlexyWorkingAreaItemControl()
        {
            DefaultStyleKey = typeof(FlexyWorkingAreaItemControl);
        }

        public string Format { get; set; }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// Replaces any current content with a centered Image that stretches the source uniformly.
        /// </summary>
        public void SetContentFromImage(ImageSource x)
        {
            FrameworkElement img = new Image
                {
                    Source = x,
                    Stretch = Stretch.Uniform,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

            Content = img;
        }
    }
}
