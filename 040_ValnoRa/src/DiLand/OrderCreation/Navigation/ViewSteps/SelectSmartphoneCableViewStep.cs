/*
 * Restricts the photo-source choice to three device sources, WIA, Android and WP8, added in that
 * fixed order, each with its own button style. The constructor passes false to the base step.
 */
using System;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectSmartphoneCableViewStep : SelectPhotoSourceViewStep
    {
        protected override void AddOptions(Action<Option> add)
        {
            add(new Option("WiaDevicePhotoSourceButtonStyle", new WiaDevicePhotoSource()));
            add(new Option("AndroidDevicePhotoSourceButtonStyle", new AndroidDevicePhotoSource()));
            add(new Option("WP8DevicePhotoSourceButtonStyle", new WP8DevicePhotoSource()));
        }

        public SelectSmartphoneCableViewStep() : base(false) { }
    }
}
