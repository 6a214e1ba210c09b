/*
 * Code-behind whose refresh handler looks up the navigator for this view and starts a new
 * NewOrderViewTask through it.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.SL.Compatibility;

using ValnoRa.Base.SL.SilverlightApp.Navigation;

#endregion

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
	public partial class NoConnectedPrintersView : UserControl
	{
		public NoConnectedPrintersView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Click-style handler; the sender and event arguments are not used.
		/// </summary>
		private void RefreshPrinters(object sender, RoutedEventArgs e)
		{
			var nav = ViewUtils.GetNavigator(this);
			nav.StartTask(new NewOrderViewTask(), false, true);
		}
	}
}
