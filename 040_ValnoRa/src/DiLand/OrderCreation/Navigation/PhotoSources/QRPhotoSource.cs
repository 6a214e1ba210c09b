namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System;
    using System.Collections.Generic;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

    /// <summary>
    /// Defines a photo source that adds a QR code image recognized by lanledor.
    /// </summary>
    internal class QRPhotoSource : PhotoSource
    {
        public override bool AutoSelectPhotos
        {
            get
            {
                // The recognized QR image is selected automatically.
                return true;
            }
        }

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
                return "QR";
            }
        }

        /// <summary>
        /// Gets the sequence of view steps that are necessary to retrieve the photos.
        /// </summary>
        /// <returns>The sequence of view steps.</returns>
        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            // Going back is blocked before QR reception starts.
            yield return new DisableKisMediaGoingBackViewStep();
            yield return new ReceivePhotosFromQRViewStep();
        }
    }
}
