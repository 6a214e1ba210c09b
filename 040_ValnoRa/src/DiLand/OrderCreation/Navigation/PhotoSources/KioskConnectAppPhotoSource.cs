/*
 * Sets up photo transfer from a phone app over Wi-Fi. It fills a view-details object with the
 * kiosk's Wi-Fi name and password, a store icon, the app name and logo, a QR code for the store
 * listing and the machine name. It then yields optional warning messages before the transfer step.
 * The QR code encodes a store address chosen from the app type and a system-settings flag.
 * Received files go to the shared Bluetooth directory, photos are auto-selected, and sorting
 * passes no key functions.
 */
#region Using Directives

using System.Collections.Generic;
using ValnoRa.Base.IO;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class KioskConnectAppPhotoSource : PhotoSource
  {
    /// <summary>
    /// Chooses the store icon, the OS label and the store address. Only Android is tested for, so
    /// every other value is treated as Apple.
    /// </summary>
    private KioskConnectAppPhotoSourceType appType;

    #region Constructors

    public KioskConnectAppPhotoSource(KioskConnectAppPhotoSourceType appType)
    {
      this.appType = appType;
    }

    #endregion

    #region Public Properties

    public override bool AutoSelectPhotos
    {
      get
      {
        return true;
      }
    }

    public override string Name
    {
      get { return "Kiosk Connect App"; }
    }

    #endregion

    #region Public Methods

    public override void ApplySort(Controls.MediaItemsControl mic)
    {
      mic.ApplySortByFunctions(false, false);
    }

    public override IEnumerable<OrderViewStep> GetViewSteps()
    {
      // Runs only when enumeration starts, so the Wi-Fi details are read again each time the steps
      // are walked.
      var wifiDetails = DiLandApp.Core.GetWiFiDetails();
      var view = new ExternalAppWifiTransferViewDetails() { SSID = wifiDetails.SSID, Password = wifiDetails.Password };

      switch(appType)
      {
        case KioskConnectAppPhotoSourceType.Android:
          view.StoreIcon = GetImageHelper.GetImage("Wireless", "AndroidStoreIcon.png", false);
          view.OS = "Android";
          break;
        // Any value other than Android, including iOS, falls here.
        default:
          view.StoreIcon = GetImageHelper.GetImage("Wireless", "AppleStoreIcon.png", false);
          view.OS = "Apple";
          break;
      }

      // Lanrenex systems show their own app name and logo; the store address in
      // GetDiLandKioskConnectAppUrl follows the same flag.
      if(DiLandApp.Core.SystemSettings.IsLanrenex)
      {
        view.AppName = "Lanrenex Life Connect";
        view.AppLogo = GetImageHelper.GetImage("PhotoSources", "DalvoVikConnectIcon.png", false);
      }
      else
      {
        view.AppName = "DiLand Kiosk Connect";
        view.AppLogo = GetImageHelper.GetImage("PhotoSources", "DiLandKioskConnectIcon.png", false);
      }

      view.AppQRCode = GetDiLandKioskConnectAppQRCode(appType);
      view.KioskID = System.Environment.MachineName;

      // Only iOS gets the download warning, and it is shown before the transfer step.
      if(appType == KioskConnectAppPhotoSourceType.iOS)
        yield return new DisplayMessageViewStep("S_PhotoSources_DownloadFromiCloudWarning");

      // This warning appears only while the system clock is earlier than the fixed cutoff compared
      // here.
      if(System.DateTime.Now < new System.DateTime(2021, 07, 01))
        yield return new ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps.DisplayMessageViewStep("S_Texts_AppNewVersionWarning");

      yield return new ExternalAppWifiTransferViewStep(view, DiLandApp.Core.FileSystemEntries.BluetoothDirectory.FullName, true);
    }

    private System.Windows.Media.Imaging.BitmapSource GetDiLandKioskConnectAppQRCode(KioskConnectAppPhotoSourceType appType)
    {
      var DiLandKioskConnectAppUrl = GetDiLandKioskConnectAppUrl(appType);

      var qrCodeEncoder = new ThoughtWorks.QRCode.Codec.QRCodeEncoder();
      // The lowest error-correction level gives the fewest modules for the address, and each
      // module is drawn six pixels wide.
      qrCodeEncoder.QRCodeErrorCorrect = ThoughtWorks.QRCode.Codec.QRCodeEncoder.ERROR_CORRECTION.L;
      qrCodeEncoder.QRCodeScale = 6;

      using(var tctx = new TemporaryContext())
      using(var encodedImage = qrCodeEncoder.Encode(DiLandKioskConnectAppUrl))
      {
        // The image is saved to a temporary file and read back into a bitmap before the using
        // blocks dispose the temporary context and the encoded image.
        var filename = tctx.GetFile();
        encodedImage.Save(filename.FullName);

        return ValnoRa.Base.Imaging.ImagingUtils.GetBitmapImage(filename.FullName, true);
      }
    }

    /// <summary>
    /// Non-Android types get the Apple store address; the Lanrenex flag switches to its own listing.
    /// </summary>
    private string GetDiLandKioskConnectAppUrl(KioskConnectAppPhotoSourceType appType)
    {
      string url = null;
      if(appType == KioskConnectAppPhotoSourceType.Android)
      {
        url = "https://play.google.com/store/apps/details?id=com.valnora.dilandkioskconnect";
        if(DiLandApp.Core.SystemSettings.IsLanrenex)
        {
          url = "https://play.google.com/store/apps/details?id=com.valnora.dalvovikconnect";
        }
      }
      else
      {
        url = "https://itunes.apple.com/us/app/diland-kiosk-connect/id816323752?l=it&ls=1&mt=8";
        if(DiLandApp.Core.SystemSettings.IsLanrenex)
        {
          url = "https://itunes.apple.com/us/app/lanrenex-life-connect/id818272017?l=it&ls=1&mt=8";
        }
      }

      return url;
    }

    #endregion
  }
}
