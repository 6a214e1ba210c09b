/*
 * Shows the image from the configured tutorial file, and any mouse button press moves on to the
 * next view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public partial class TutorialView : UserControl
    {
        public TutorialView()
        {
            InitializeComponent();
            this.MouseDown += WhenMouseDown;

            TutorialImage.Source = ImagingUtils.GetBitmapImageOrNull(DiLandApp.Core.FileSystemEntries.TutorialFile.FullName);
        }
        
        private void WhenMouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewNavigator<OrderViewState> navigator = this.GetViewNavigator<OrderViewState>();

            // Without a view navigator above this control, a click does nothing.
            if (navigator != null)
                navigator.ActivateNextView();
        }
    }
}
