namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ValnoRa.Base.Imaging;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.WindowsApp;
    using LanleDor;

    /// <summary>
    /// Defines a photo source for receiving the photos from a kiosk connect smartphone app over Wi-Fi.
    /// </summary>
    internal class KisExternalAppWifiTransferPhotoSource : PhotoSource
    {
        /// <summary>
        /// The kiosk connect app type for this photo source
        /// </summary>
        KioskConnectAppPhotoSourceType appType;


        /// <summary>
        /// Initializes a new instance of the <see cref="KisExternalAppWifiTransferPhotoSource"/> class.
        /// </summary>
        /// <param name="appType">Type used for kiosk connect app photo source.</param>
        public KisExternalAppWifiTransferPhotoSource(KioskConnectAppPhotoSourceType appType)
        {
            // The type is stored only so that GetViewSteps can choose the store, the icons and the
            // extra iOS message later on.
            this.appType = appType;
        }


        /// <summary>
        /// Photos arriving from this source are selected automatically, so the customer does not
        /// pick them one by one.
        /// </summary>
        public override bool AutoSelectPhotos
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the name of the <see cref="PhotoSource"/>.
        /// </summary>
        /// <value>
        /// The name of the <see cref="PhotoSource"/>.
        /// </value>
        /// <remarks>
        /// This name shouldn't be localized.
        /// </remarks>
        public override String Name
        {
            get
            {
                // This fixed name identifies the source, so Android and iOS instances of this
                // class report the same name.
                return "Wi-Fi";
            }
        }

        /// <summary>
        /// Gets the sequence of view steps that are necessary to retrieve the photos.
        /// </summary>
        /// <returns>
        /// The sequence of view steps.
        /// </returns>
        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            // The informations are read when enumeration starts, and the hot folder path is used
            // only by the last step.
            LanleDorInformations kioskConnectAppInformations = DiLandApp.Core.LanleDor.GetInformations();
            ExternalAppWifiTransferViewDetails kioskConnectAppViewDetails = new ExternalAppWifiTransferViewDetails()
            {
                SSID = DiLandApp.Core.LanleDor.GetWifiNetworkName(),
                Password = String.Empty,
            };

            // Any value other than Android, including iOS, falls to the Apple branch, so a new
            // enum member would show Apple store details.
            switch (appType)
            {
                case KioskConnectAppPhotoSourceType.Android:
                    var linfosAndroid = DiLandApp.Core.LanleDor.GetSmartphonesApplicationsList("Android");
                    // The selected entry is preferred. If none is selected, the first entry is
                    // used. First throws when the list is empty, so at least one app must be
                    // configured for each platform.
                    LanguageInfos languageInfosAndroid = linfosAndroid.FirstOrDefault(x => x.IsSelected) ?? linfosAndroid.First();
                    kioskConnectAppViewDetails.AppName = languageInfosAndroid.Name;
                    kioskConnectAppViewDetails.AppLogo = ImagingUtils.GetBitmapImageOrNull(languageInfosAndroid.StoreAppPath, true);
                    kioskConnectAppViewDetails.AppQRCode = ImagingUtils.GetBitmapImageOrNull(languageInfosAndroid.FlagPath, true);
                    kioskConnectAppViewDetails.StoreIcon = GetImageHelper.GetImage("Wireless", "AndroidStoreIcon.png");
                    kioskConnectAppViewDetails.OS = "Android";
                    break;
                case KioskConnectAppPhotoSourceType.iOS:
                default:
                    var linfosiOs = DiLandApp.Core.LanleDor.GetSmartphonesApplicationsList("Apple");
                    // This branch uses the same fallback as Android: the selected entry, otherwise
                    // the first one. An empty Apple list throws here.
                    LanguageInfos languageInfosOst = linfosiOs.FirstOrDefault(x => x.IsSelected) ?? linfosiOs.First();
                    kioskConnectAppViewDetails.AppName = languageInfosOst.Name;
                    kioskConnectAppViewDetails.AppLogo = ImagingUtils.GetBitmapImageOrNull(languageInfosOst.StoreAppPath, true);
                    kioskConnectAppViewDetails.AppQRCode = ImagingUtils.GetBitmapImageOrNull(languageInfosOst.FlagPath, true);
                    kioskConnectAppViewDetails.StoreIcon = GetImageHelper.GetImage("Wireless", "AppleStoreIcon.png");
                    kioskConnectAppViewDetails.OS = "Apple";
                    break;

            }

            // The cloud download warning is shown only for an explicit iOS type and not for the
            // default branch.
            if (this.appType == KioskConnectAppPhotoSourceType.iOS)
            {
                yield return new DisplayMessageViewStep("S_PhotoSources_DownloadFromiCloudWarning");
            }

            // Going back is disabled before the Wi-Fi service starts, so the customer cannot leave
            // in the middle of a transfer.
            yield return new DisableKisMediaGoingBackViewStep();
            yield return new StartKisWifiServiceViewStep();
            yield return new DownloadAppViewStep(kioskConnectAppViewDetails);
            // The final false argument is passed unchanged to the transfer step. Photos are read
            // from the kiosk interface hot folder.
            yield return new ExternalAppWifiTransferViewStep(kioskConnectAppViewDetails, kioskConnectAppInformations.WifiHotFolderPath, false);
        }
    }
}
