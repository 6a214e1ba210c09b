/*
 * Configures the shared WiFi upload web site in the constructor, then shows the WiFi receive view
 * with a long timeout.
 */
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Collections.Generic;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class ReceivePhotosFromWiFiViewStep : OrderViewStep
  {
    public ReceivePhotosFromWiFiViewStep()
    {
      Title = "S_Views_ReceivePhotosFromWiFi_Title";
      LongTimeout = true;

      var allowedExtensions = new List<string> { "image/*" };
      if (DiLandApp.Core.Settings.ShowPdfFiles)
        allowedExtensions.Add(".pdf");
      DiLandApp.Core.WiFiPhotoUploadWebSite.Parameters["Param_Allowed_Extensions"] = string.Join(",", allowedExtensions.ToArray());

      if (DiLandApp.Core.Settings.KioskMode == KioskMode.SendAndPrint)
      {
        CanTimeout = false;
        // With WiFi-without-app as the send-and-print source, the site uses its send-and-print
        // page, the maximum photo count and an uploaded count reset to "0". The previous and next
        // buttons are hidden. Any other source hides the whole bar.
        if (DiLandApp.Core.Settings.SendAndPrintModePhotoSource == SendAndPrintModePhotoSource.WiFiWithoutApp)
        {
          DiLandApp.Core.WiFiPhotoUploadWebSite.DefaultPage = "DefaultSendAndPrint.htm";
          DiLandApp.Core.WiFiPhotoUploadWebSite.Parameters["Param_Order_Max_Number_Of_Files"] = DiLandApp.Core.Settings.SendAndPrintModeMaxNumberOfPhotos.ToString();
          DiLandApp.Core.WiFiPhotoUploadWebSite.Parameters["Param_Number_Of_Uploaded_Files"] = "0";
          ForceHideActivatePreviousViewButton = true;
          ForceHideActivateNextViewButton = true;
        }
        else
          DisplayButtonBar = false;
      }
    }

    protected override FrameworkElement GetOrderContent()
    {
      return new ReceivePhotosFromWiFiView();
    }
  }
}
