namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System;
    using System.Collections.Generic;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

    /// <summary>
    /// Defines a photo source for logging into Photokina and downloading the orders from there.
    /// </summary>
    internal class PhotokinaPhotoSource : PhotoSource
    {
        /// <summary>
        /// Gets the name of the <see cref="PhotoSource" />.
        /// </summary>
        /// <value>
        /// The name of the <see cref="PhotoSource" />.
        /// </value>
        /// <remarks>
        /// This name shouldn't be localized.
        /// </remarks>
        public override String Name
        {
            get
            {
                return "Photokina";
            }
        }

        /// <summary>
        /// Gets the sequence of view steps that are necessary to retrieve the photos.
        /// </summary>
        /// <returns>The sequence of view steps.</returns>
        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            // A single login step handles both login and order download.
            yield return new PhotokinaPhotoSourceLoginViewStep();
        }
    }
}
