/*
 * Loads the albums of the current social network account and stores them in the view state as a
 * new media group for the order.
 */
using System.Linq;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class GetSocialNetworkAlbumsViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            var state = ViewNavigator.ViewState;
            // GetAlbums runs during execution, and the result replaces any earlier MediaGroup in
            // the shared ViewState.
            state.MediaGroup = new SocialNetworkAccountMediaGroup(state.Order, state.SocialNetwork.GetAlbums());
        }
    }
}
