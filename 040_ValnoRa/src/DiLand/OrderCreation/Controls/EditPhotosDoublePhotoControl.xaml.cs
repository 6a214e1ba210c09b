/*
 * WPF user control built from XAML markup, whose close button the second constructor shows or
 * collapses.
 */
using System.Windows;
using ValnoRa.Base.Controls;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class EditPhotosDoublePhotoControl : UserControl
    {
        public EditPhotosDoublePhotoControl()
        {
            InitializeComponent();
        }        

        public EditPhotosDoublePhotoControl(bool showCloseButton) : this()
        {
            // Runs after this() has called InitializeComponent, which creates CloseButton;
            // Collapsed also frees the button's layout space.
            CloseButton.Visibility = showCloseButton ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
