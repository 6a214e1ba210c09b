/*
 * Two event handlers, each moving the order navigation to the next view; the demo handler first
 * sets the core's demo flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValnoRa.Base.SL.SilverlightApp.Navigation;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views {
	public partial class ChooseDemoOrActivationModeView : UserControl {
		public ChooseDemoOrActivationModeView() {
			InitializeComponent();
		}

		void EnterInDemoMode(object sender, RoutedEventArgs e) {
			ViewNavigator<OrderViewState> viewNavigator = ViewUtils.GetNavigator(this);
			// Set before ActivateNextView, so the flag already reads true when the next view is
			// activated.
			DiLandApp.Core.EnterInDemoMode = true;
			viewNavigator.ActivateNextView();
		}

		void EnterInActivationMode(object sender, RoutedEventArgs e) {
			ViewNavigator<OrderViewState> viewNavigator = ViewUtils.GetNavigator(this);
			// EnterInDemoMode is not touched here, so it keeps its earlier value.
			viewNavigator.ActivateNextView();
		}
	}
}
