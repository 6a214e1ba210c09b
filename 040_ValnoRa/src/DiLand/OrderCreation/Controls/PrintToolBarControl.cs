/*
 * Shows a print toolbar whose visible parts depend on system settings, and lists the printers
 * known to the shared printer registry. The constructor refreshes the registry before the first
 * binding so the list starts current. It then subscribes to the registry's new-printer event, and
 * each time that event fires the printer list is rebound.
 */
namespace ValnoRa.DiLand.OrderCreation.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media.Imaging;
	using ValnoRa.Base.Commanding;
	using ValnoRa.DiLand.Library.Domain;
	using ValnoRa.DiLand.OrderCreation.Navigation.Views;
	using ValnoRa.DiLand.WindowsApp;
	using ValnoRa.SDSystem.Library;
	using ThoughtWorks.QRCode.Codec;

	/// <summary>
	/// Lógica de interacción para PrintToolBarControl.xaml
	/// </summary>
	public partial class PrintToolBarControl :
		UserControl
	{
		/// <summary>
		/// The initialize.
		/// </summary>
		public PrintToolBarControl()
		{
			this.InitializeComponent();
			DiLandApp.Core.RefreshPrinterQueuePrinterRegistry();
			this.RefreshPrinters();
			PrinterQueuePrinterRegistry.Instance.NewPrintersFound += this.WhenNewPrintersFound;
			// Both toolbars start collapsed so that exactly one of them is shown by the branch
			// below.
			this.HomeToolBar.Visibility = Visibility.Collapsed;
			this.PrintToolBar.Visibility = Visibility.Collapsed;

			if (DiLandApp.Core.SystemSettings.IsDradaRixClient)
			{
				this.HomeToolBar.Visibility = Visibility.Visible;
			}
			else
			{
				this.PrintToolBar.Visibility = Visibility.Visible;
			}

			if (DiLandApp.Core.SystemSettings.IsBramerenLab)
			{
				BitmapImage image = DiLandApp.Core.GetPrintToolLogo();
				this.LogoImage.Source = null;
				this.LogoImage.Source = image;
			}

		}

		/// <summary>
		/// The refresh printers.
		/// </summary>
		private void RefreshPrinters()
		{
			// In this mode the printer list is hidden and never bound.
			if (DiLandApp.Core.SystemSettings.IsPhotoBookPlusD)
			{
				this.PrintersControl.Visibility = Visibility.Collapsed;
				return;
			}

			var printers =
				PrinterQueuePrinterRegistry.Instance.Printers;
			// Clearing ItemsSource first forces a rebind even when the registry returns the same
			// collection instance.
			this.PrintersControl.ItemsSource = null;
			this.PrintersControl.ItemsSource = printers;
		}

		/// <summary>
		/// The when new printers found.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The e.
		/// </param>
		private void WhenNewPrintersFound(object sender, System.EventArgs e)
		{
			this.RefreshPrinters();

		}

	}
}
