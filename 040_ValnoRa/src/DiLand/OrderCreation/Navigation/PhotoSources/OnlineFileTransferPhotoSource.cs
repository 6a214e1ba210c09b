namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System;
    using System.Collections.Generic;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

    /// <summary>
    /// Defines a photo source for printing the photos uploaded with a web browser.
    /// </summary>
    internal class OnlineFileTransferPhotoSource : PhotoSource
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
                return "OnlineFileTransfer";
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
            // Requirements are checked before the warning and the upload, so that no message is
            // shown when transfer is impossible.
            yield return new VerifyOnlineFileTransferRequirementsViewStep(true);
            // The message key is looked up at display time, so it must exist in the string
            // resources.
            yield return new DisplayMessageViewStep("S_PhotoSources_OnlineFileTransfer_Warning");
            yield return new ReceivePhotosFromOnlineFileTransferViewStep();
        }
    }
}
