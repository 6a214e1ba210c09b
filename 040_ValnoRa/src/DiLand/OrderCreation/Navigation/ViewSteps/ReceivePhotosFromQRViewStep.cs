/*
 * Shows the QR receive view with a long timeout. Send-and-print kiosk mode turns the timeout off
 * and hides the button bar.
 */
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class ReceivePhotosFromQRViewStep : OrderViewStep
  {
    public ReceivePhotosFromQRViewStep()
    {
      Title = "S_Views_ReceivePhotosFromQR_Title";
      LongTimeout = true;
      if (DiLandApp.Core.Settings.KioskMode == KioskMode.SendAndPrint)
      {
        CanTimeout = false;
        DisplayButtonBar = false;
      }
    }

    protected override FrameworkElement GetOrderContent()
    {
      return new ValnoRa.DiLand.OrderCreation.Navigation.Views.ReceivePhotosFromQRView();
    }
  }
}
