/*
 * Waits for a scanned QR code on the museum-mode photo-source step. It accepts the code only when
 * it yields a non-empty extended user id whose folder exists under the configured museum user-id
 * directory. On success, the extended and short ids are stored on the order and the navigator
 * moves to the next view. Otherwise a localized message is shown and this view stays.
 */
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Utils;
using System.IO;
using ValnoRa.Base.Logging;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
  public class MuseumModeQRCodePhotoSourceScanCodeView : OrderViewBase, IBarcodeReceiver
  {
    static MuseumModeQRCodePhotoSourceScanCodeView()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(MuseumModeQRCodePhotoSourceScanCodeView), new FrameworkPropertyMetadata(typeof(MuseumModeQRCodePhotoSourceScanCodeView)));
    }

    public MuseumModeQRCodePhotoSourceScanCodeView()
    {
    }

    #region IBarcodeReceiver Members

    /// <summary>
    /// Returns true in both outcomes, so every barcode counts as handled by this view.
    /// </summary>
    public bool ManageBarcode(string barcode)
    {
      var vn = ViewNavigator;
      var vs = ViewNavigator.ViewState;

      String extendedUserId = MuseumModeUtils.GetExtendedUserIdFromBarcode(barcode);
      Logger.Info("ManageBarcode", LogParams.Add("BarcodeContent", barcode).And("ExtendedUserId", extendedUserId));

      var directory = Path.Combine(DiLandApp.Core.Settings.MuseumModeUserIdDirectory, extendedUserId);
      // Both conditions must hold, e.g. a non-empty id with no matching folder is rejected.
      if (StringUtils.HasContent(extendedUserId) && Directory.Exists(directory))
      {
        vs.Order.MuseumModeExtendedUserId = extendedUserId;
        vs.Order.MuseumModeShortUserId = MuseumModeUtils.GetShortUserIdFromExtendedUserId(extendedUserId);
        vn.ActivateNextView();
        return true;
      }

      // The callback ignores the button result, and the view remains active for another scan.
      ViewUtils.ShowMessage(this, "S_Views_MuseumScannedQRCodeNotValid", MessageBoxButton.OK, result => { }, null);

      return true;
    }

    #endregion
    #region Overrides

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      backgroundImage = GetTemplateChild("PART_Image") as Image;
    }

    protected override void OnLoaded()
    {
      base.OnLoaded();
      var useBitmapSourceCache = false;

      if (backgroundImage != null)
      {
        // load the image ensuring it is not cached
        BitmapSource img = GetImageHelper.GetImage("PhotoSources", "MuseumModeQRCodeScan.png", useBitmapSourceCache);
        // set the image resource
        backgroundImage.Source = img;
        // Capping the element at the image's own size in device-independent units keeps the
        // picture from being scaled up beyond it.
        backgroundImage.MaxWidth = img.Width;
        backgroundImage.MaxHeight = img.Height;
      }
    }
    #endregion
    private Image backgroundImage;
  }
}
