/*
 * Shows the Bluetooth receive view with a long timeout. In send-and-print kiosk mode the step
 * cannot time out and its button bar is hidden.
 */
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class ReceivePhotosFromBluetoothViewStep : OrderViewStep
  {
    public ReceivePhotosFromBluetoothViewStep()
    {
      Title = "S_Views_ReceivePhotosFromBluetooth_Title";
      LongTimeout = true;
      if (DiLandApp.Core.Settings.KioskMode == KioskMode.SendAndPrint)
      {
        CanTimeout = false;
        DisplayButtonBar = false;
      }
    }

    protected override FrameworkElement GetOrderContent()
    {
      return new ValnoRa.DiLand.OrderCreation.Navigation.Views.ReceivePhotosFromBluetoothView();
    }
  }
}
