/*
 * Shows the online file transfer receive view with a long timeout.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class ReceivePhotosFromOnlineFileTransferViewStep : OrderViewStep
  {
    public ReceivePhotosFromOnlineFileTransferViewStep()
    {
      Title = "S_PhotoSources_OnlineFileTransfer2";
      LongTimeout = true;
      // In send-and-print mode timeouts are off. When online file transfer is that mode's photo
      // source, the bar stays but its previous and next buttons are forced hidden; otherwise the
      // whole bar is hidden.
      if (DiLandApp.Core.Settings.KioskMode == KioskMode.SendAndPrint)
      {
        CanTimeout = false;
        if (DiLandApp.Core.Settings.SendAndPrintModePhotoSource == SendAndPrintModePhotoSource.OnlineFileTransfer)
        {
          ForceHideActivatePreviousViewButton = true;
          ForceHideActivateNextViewButton = true;
        }
        else
          DisplayButtonBar = false;
      }
    }

    protected override FrameworkElement GetOrderContent()
    {
      return new ReceivePhotosFromOnlineFileTransferView();
    }
  }
}
