/*
 * Builds the social network for the photo source already chosen and stores both the network and
 * its login address in the shared view state.
 */
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.SocialNetworks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class CreatingSocialNetworkViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            // The cast throws if the stored photo source is not a social network source.
            SocialNetworkPhotoSource photoSource = (SocialNetworkPhotoSource)ViewNavigator.ViewState.PhotoSource;
            SocialNetwork socialNetwork = photoSource.CreateSocialNetwork();
            ViewNavigator.ViewState.SocialNetwork = socialNetwork;
            ViewNavigator.ViewState.SocialNetworkLoginUri = photoSource.GetLoginUri(socialNetwork);
        }
    }
}
