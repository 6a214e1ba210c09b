/*
 * Apple device photo source. It warns about iCloud downloads, enables the KIS media "Smartphone"
 * and disables it on going back. It then connects the device through WIA or WPD, sorting items by
 * date taken.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Collections.Generic;


namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class WiaDevicePhotoSource : PhotoSource
    {
        public WiaDevicePhotoSource()
        {
        }

        public override string Name
        {
            get { return "Apple"; }
        }

        public override void ApplySort(MediaItemsControl mic)
        {
            mic.ApplySortByFunctions(includeFoldersFirst: false, includePhotosFirst: false, orderingFunctions: x => x.DateTaken);
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
			// The iCloud warning is yielded before anything else, so it is shown before any device
			// step.
			yield return new DisplayMessageViewStep("S_PhotoSources_DownloadFromiCloudWarning");
            yield return new EnableKisMediaViewStep(GetKisMediaIndex());
            yield return new DisableKisMediaGoingBackViewStep();

            // WIA is chosen only on OS major version 5, and even then SupportsLanleDor together
            // with UseAppleDevicesAsWPD forces WPD; for example, on major version 6 WPD is used
            // whatever the settings say.
            bool wia = Environment.OSVersion.Version.Major == 5;
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor && DiLandApp.Core.Settings.UseAppleDevicesAsWPD) wia = false;

            if (wia) yield return new ConnectWiaDeviceViewStep();
            else yield return new ConnectWpdDeviceViewStep();
        }

        protected override string GetKisMediaCode()
        {
            return "Smartphone";
        }
    }
}
