/*
 * A working-area control that holds any object in a bindable Content dependency property and never
 * accepts drops. Format is a plain string property with no logic attached. SetContentFromImage
 * wraps an ImageSource in an Image that keeps its aspect ratio and is centred in both directions,
 * then stores it as Content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValnoRa.Base;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyWorkingAreaItemControl : FlexyControl
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof (object), typeof (FlexyWorkingAreaItemControl), new PropertyMetadata(null));

        static FlexyWorkingAreaItemControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyWorkingAreaItemControl), new FrameworkPropertyMetadata(typeof(FlexyWorkingAreaItemControl)));
        }

        public string Format { get; set; }
        
        public override bool AcceptDrag(DragEventArgs e)
        {
            // Every drag over this control is refused, whatever data it carries.
            return false;
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public void SetContentFromImage(ImageSource x)
        {
            // A new Image is made on each call and replaces whatever Content held before.
            FrameworkElement content = new Image { Source = x, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            Content = content;
        }
    }
}
