/*
 * Shows the receive view for the app type given to the constructor, under the WiFi title, with a
 * long timeout. Kiosk mode does not change its settings.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class ReceivePhotosFromKioskConnectAppViewStep : OrderViewStep
  {
    private KioskConnectAppPhotoSourceType appType;

    public ReceivePhotosFromKioskConnectAppViewStep(KioskConnectAppPhotoSourceType appType)
    {
      Title = "S_Views_ReceivePhotosFromWiFi_Title";
      LongTimeout = true;
      this.appType = appType;
    }

    protected override FrameworkElement GetOrderContent()
    {
      return new ReceivePhotosFromKioskConnectAppView(appType);
    }
  }
}
