/*
 * Drives a Wi-Fi transfer from a companion phone app. When enumerated, it picks the kiosk's
 * address and derives a kiosk ID and password from it. It then fills the transfer view details
 * with a store QR code, store name and logo for the platform chosen at construction. Finally it
 * blocks going back to KIS media, starts the KIS Wi-Fi service and hands the details plus a fixed
 * local wireless directory to the transfer step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using ThoughtWorks.QRCode.Codec;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class IxvonoPhotoPrintsWifiTransferPhotoSource : PhotoSource
    {
        private KioskConnectAppPhotoSourceType appType;

        public IxvonoPhotoPrintsWifiTransferPhotoSource(KioskConnectAppPhotoSourceType appType)
        {
            this.appType = appType;
        }

        public override string Name
        {
            get { return "Wi-Fi"; }
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            // The configured WiFiIpAddress wins when it has content; otherwise the local address
            // from NetUtils is used.
            var ipAddress = new[] { DiLandApp.Core.Settings.WiFiIpAddress, NetUtils.GetLocalIpAddress() }.FirstOrDefault(x => StringUtils.HasContent(x));
            // The fourth dotted part becomes both ID and password: for an address ending in .42
            // the kiosk shows "Kiosk 42" with password "42".
            var kioskId = ipAddress.Split('.')[3];

            var details = new ExternalAppWifiTransferViewDetails()
            {
                SSID = DiLandApp.Core.Settings.IxvonoWiFiName,
                KioskID = string.Concat("Kiosk ", kioskId),
                Password = kioskId,
                AppName = "PhotoPrints"
            };

            // Only the Android type gets the Android store page; every other value of the app type
            // falls to the default branch.
            switch (this.appType)
            {
                case KioskConnectAppPhotoSourceType.Android:
                    {
                        var qrEncoder = new QRCodeEncoder();
                        qrEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.L;
                        qrEncoder.QRCodeScale = 10;
                        var outputData = "https://play.google.com/store/apps/details?id=eu.dnpphoto.photoprints";
                        // The QR bitmap is written to a file from the temporary context and
                        // reloaded as an image while that context is still open.
                        using (var context = new TemporaryContext())
                        {
                            using (var bitmap = qrEncoder.Encode(outputData))
                            {
                                var qrCodeFsi = context.GetFile();
                                bitmap.Save(qrCodeFsi.FullName);
                                details.AppQRCode = ImagingUtils.GetBitmapImage(qrCodeFsi.FullName, true);
                            }
                        }
                        details.OS = "Android";
                        details.Store = "Google Play Store";
                        details.StoreLogo = GetImageHelper.GetImage("Wireless", "AndroidStore.png", false);
                        break;
                    }
                default:
                    {
                        var qrEncoder = new QRCodeEncoder();
                        qrEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.L;
                        qrEncoder.QRCodeScale = 10;
                        var outputData = "https://itunes.apple.com/us/app/photoprints/id673090271?mt=8";
                        using (var context = new TemporaryContext())
                        {
                            using (var bitmap = qrEncoder.Encode(outputData))
                            {
                                var qrCodeFsi = context.GetFile();
                                bitmap.Save(qrCodeFsi.FullName);
                                details.AppQRCode = ImagingUtils.GetBitmapImage(qrCodeFsi.FullName, true);
                            }
                        }
                        details.OS = "Apple";
                        details.Store = "App Store";
                        details.StoreLogo = GetImageHelper.GetImage("Wireless", "AppleStore.png", false);
                        break;
                    }
            }

            yield return new DisableKisMediaGoingBackViewStep();

            yield return new StartKisWifiServiceViewStep();

            // Unlike the other steps, the receive directory here is a fixed path rather than one
            // taken from the file-system settings.
            yield return new ExternalAppWifiTransferViewStep(details, new DirectoryInfoEx(@"C:\Wireless", true).FullName);
        }
    }
}
