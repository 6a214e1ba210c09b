/*
 * Windows Phone photo source that sorts items by date taken and connects the phone as a WPD
 * device. It first enables the KIS media for its code, "Smartphone", and disables it again if the
 * user goes back.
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
using System.Collections.Generic;


namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class WP8DevicePhotoSource : PhotoSource
    {
        public WP8DevicePhotoSource()
        {
        }

        public override string Name
        {
            get { return "Windows Phone"; }
        }

        public override void ApplySort(MediaItemsControl mic)
        {
            // Items are sorted only by DateTaken, with no folders-first or photos-first grouping.
            mic.ApplySortByFunctions(includeFoldersFirst: false, includePhotosFirst: false, orderingFunctions: x => x.DateTaken);
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            // Steps are yielded in order: KIS media is enabled, going back disables it, and only
            // then is the device connected.
            yield return new EnableKisMediaViewStep(GetKisMediaIndex());
            yield return new DisableKisMediaGoingBackViewStep();

            yield return new ConnectWpdDeviceViewStep();
        }

        protected override string GetKisMediaCode()
        {
            return "Smartphone";
        }
    }
}
