/*
 * Loads photos from an Android phone through WPD: it enables the KIS media whose Name matches
 * "Smartphone", blocks going back, connects the device, and sorts items by date taken.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class AndroidDevicePhotoSource : PhotoSource
    {
        public override string Name
        {
            get
            {
                return "Android";
            }
        }

        public override void ApplySort(Controls.MediaItemsControl mic)
        {
            mic.ApplySortByFunctions(false, false, x => x.DateTaken);
        }

        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            // Looked up in the KIS file at enumeration time; -1 when the file or a matching Device
            // entry is missing.
            yield return new EnableKisMediaViewStep(base.GetKisMediaIndex());

            yield return new DisableKisMediaGoingBackViewStep();

            yield return new ConnectWpdDeviceViewStep();
        }

        protected override string GetKisMediaCode()
        {
            return "Smartphone";
        }
    }
}
