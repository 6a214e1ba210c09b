/*
 * Code-behind for one photo tile whose DataContext is a PhotoItem. Its buttons step the photo's
 * Quantity by one, and each resize raises a PreviewControl change on the photo so that bindings
 * read the preview again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;

namespace ValnoRa.DiLand.SL.SilverlightApp.Controls
{
    public partial class PhotoItemControl : UserControl
    {
        public PhotoItemControl()
        {
            InitializeComponent();
            // Subscribed in the constructor, so every resize for the control's whole lifetime
            // reaches WhenSizeChanged.
            SizeChanged += WhenSizeChanged;
        }

        private PhotoItem Photo
        {
            get
            {
                // This is a hard cast, so a DataContext of any other type throws
                // InvalidCastException. A null DataContext gives null, which WhenSizeChanged
                // checks.
                return (PhotoItem)DataContext;
            }
        }

        private void DecrementQuantity(object sender, RoutedEventArgs e)
        {
            Photo.Quantity -= 1;
        }

        private void IncrementQuantity(object sender, RoutedEventArgs e)
        {
            Photo.Quantity += 1;
        }

        private void WhenSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A size change invalidates the benefits of a GenerateTiny
            // processing, so recompute it.
            if (Photo != null)
            {
                // The null check covers a resize that happens before a DataContext is set.
                Photo.OnPropertyChanged("PreviewControl");
            }
        }
    }
}
