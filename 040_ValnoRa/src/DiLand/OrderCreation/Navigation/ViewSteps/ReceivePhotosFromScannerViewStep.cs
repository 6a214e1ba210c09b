/*
 * Shows the scanner receive view with a long timeout. It passes the scanner hot folder from
 * settings and the full path of the Bluetooth directory.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class ReceivePhotosFromScannerViewStep : OrderViewStep
  {
    public ReceivePhotosFromScannerViewStep()
    {
      Title = "S_Views_ReceivePhotosFromScanner_Title";
      LongTimeout = true;
    }

    protected override FrameworkElement GetOrderContent()
    {
      return new ReceivePhotosFromScannerView(DiLandApp.Core.Settings.ScannerHotFolder, DiLandApp.Core.FileSystemEntries.BluetoothDirectory.FullName);
    }
  }
}
