/*
 * Shows the latest barcode read by the application's shared scanner. The control subscribes to the
 * scanner when loaded and unsubscribes when unloaded, so it receives scans only while it is in the
 * tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Components;

namespace ValnoRa.DiLand.OrderCreation.Controls {
	/// <summary>
	/// Interaction logic for BarcodeScannerTestControl.xaml
	/// </summary>
	public partial class BarcodeScannerTestControl : UserControl {
		public BarcodeScannerTestControl() {
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(WhenLoaded);
			this.Unloaded += new RoutedEventHandler(WhenUnloaded);
		}

		private void WhenBarcodeScanned(object sender, BarcodeEventArgs e) {
			// Each scan replaces the text, so only the most recent barcode is visible.
			ScannedBarcodeTextBlock.Text = e.Barcode;
		}

		private void WhenLoaded(object sender, RoutedEventArgs e) {
			DiLandApp.Core.BarcodeScanner.BarcodeScanned += new EventHandler<BarcodeEventArgs>(WhenBarcodeScanned);
		}

		private void WhenUnloaded(object sender, RoutedEventArgs e) {
			// Removal works with a new delegate instance because delegates with the same target
			// and method compare equal.
			DiLandApp.Core.BarcodeScanner.BarcodeScanned -= new EventHandler<BarcodeEventArgs>(WhenBarcodeScanned);
		}


	}
}
