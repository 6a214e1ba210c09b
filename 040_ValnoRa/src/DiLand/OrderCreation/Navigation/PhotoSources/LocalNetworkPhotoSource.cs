namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System.Collections.Generic;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

    /// <summary>
    /// Defines a photo source for local network devices.
    /// </summary>
    internal class LocalNetworkPhotoSource : PhotoSource
    {
        public override string Name
        {
            // This fixed identifier should not be localized.
            get { return "LocalNetwork"; }
        }

        /// <summary>
        /// Gets the sequence of view steps that are necessary to retrieve the photos.
        /// </summary>
        /// <returns>
        /// The sequence of view steps.
        /// </returns>
        public override IEnumerable<OrderViewStep> GetViewSteps()
        {
            // The steps run in order. A password is asked first, then computers are found and one
            // is picked, then its shares are found and one is picked. The "No…Found" steps sit
            // right after each search so that an empty result is handled before any selection.
            yield return new TypeProtectedPhotoSourcesPasswordViewStep();
            yield return new RetrieveLocalNetworkComputersViewStep();
            yield return new NoLocalNetworkComputersFoundViewStep();
            yield return new SelectLocalNetworkComputerViewStep();
            yield return new RetrieveLocalNetworkComputerSharedFoldersViewStep();
            yield return new NoLocalNetworkComputerSharedFoldersFoundViewStep();
            yield return new SelectLocalNetworkComputerSharedFolderViewStep();
            // The chosen shared folder becomes the media group for the order.
            yield return new SetMediaGroupViewStep();
        }
    }
}
