/*
 * A user control that shows an icon picked by file name and exposes a thumb from its markup as
 * ThumbElement. Each change to IconName rebuilds the image from the assembly's Images folder. The
 * control is its own data context so bindings follow the icon, and left presses are marked
 * unhandled so they keep routing upward.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public partial class FlexyThumbControl : UserControl
    {
        /// <summary>
        /// Runs on every IconName change and pushes a freshly built Icon into the image element.
        /// </summary>
        private static PropertyChangedCallback iconNameChanged = (ss, ee) =>
        {
            if (ss == null)
            {
                return;
            }

            FlexyThumbControl fThumb = ss as FlexyThumbControl;

            fThumb.IconControl.Source = fThumb.Icon;
        };

        public static readonly DependencyProperty IconNameProperty =
            DependencyProperty.Register(
                "IconName",
                typeof(string),
                typeof(FlexyThumbControl),
                new PropertyMetadata(
                    "",
                    new PropertyChangedCallback(iconNameChanged)));

        public FlexyThumbControl()
        {
            InitializeComponent();

            ThumbElement = T;

            // para que se actualicen los binding bien ante cambios de icono
            DataContext = this; 
        }

        /// <summary>
        /// Builds a relative component URI under Images in the ValnoRa.ZenmeNix.Flexy assembly and
        /// creates a new BitmapImage on each read; only a null name yields no image.
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                if (IconName == null)
                {
                    return null;
                }
                Uri uri = new Uri(string.Format("/ValnoRa.ZenmeNix.Flexy;component/Images/{0}", IconName), UriKind.RelativeOrAbsolute);
                return new BitmapImage(uri);
            }
        }

        public Thumb ThumbElement { get; private set; }

        public string IconName
        {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Resets Handled after the base handling so the press still bubbles to ancestors.
            e.Handled = false;
        }

    }
}
