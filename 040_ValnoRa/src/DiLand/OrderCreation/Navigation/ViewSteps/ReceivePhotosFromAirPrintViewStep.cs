/*
 * Shows the AirPrint receive view for the hot folder passed in, with a long timeout.
 */
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class ReceivePhotosFromAirPrintViewStep : OrderViewStep
  {
    private readonly string hotFolder;

    public ReceivePhotosFromAirPrintViewStep(string hotFolder)
    {
      Title = "S_Views_ReceivePhotosFromAirPrint_Title";
      this.hotFolder = hotFolder;
      LongTimeout = true;
      // In send-and-print kiosk mode the step cannot time out and its button bar is hidden.
      if (DiLandApp.Core.Settings.KioskMode == KioskMode.SendAndPrint)
      {
        CanTimeout = false;
        DisplayButtonBar = false;
      }
    }

    protected override FrameworkElement GetOrderContent()
    {
      return new ValnoRa.DiLand.OrderCreation.Navigation.Views.ReceivePhotosFromAirPrintView(hotFolder);
    }
  }
}
