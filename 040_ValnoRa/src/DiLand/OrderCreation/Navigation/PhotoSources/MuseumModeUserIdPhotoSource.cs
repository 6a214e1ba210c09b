namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System;
    using System.Collections.Generic;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

    /// <summary>
    /// Defines a photo source that permits the selection and the reloading of the photos through a user Id.
    /// </summary>
    internal class MuseumModeUserIdPhotoSource : PhotoSource
    {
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
                return "MuseumModeUserId";
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="PhotoSource"/> supports the reload of the photos.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the <see cref="PhotoSource"/> supports the reload of the photos; otherwise, <c>false</c>.
        /// </value>
        public override Boolean SupportsReloadPhotos
        {
            get
            {
                // Reload support lets the same user ID retrieve the photos again later.
                return true;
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
            // The ID is entered first. The directory setup step then uses it, just as the QR code
            // variant does.
            yield return new MuseumModeUserIdPhotoSourceEnterIdViewStep();
            yield return new MuseumModeSetupOrderDirectoriesViewStep();
        }
    }
}
