/*
 * Lets the user take photos from this network after signing in with a user name and password.
 * CreateSocialNetwork builds the network object rooted at the app's default local photo storage
 * directory. GetLoginViewSteps yields a single step that collects the credentials. Login then
 * reads them from the shared OrderViewState and passes them to that same network object.
 */
using System.Collections.Generic;

using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.SocialNetworks;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class CalmeLioSocialNetworkPhotoSource : SocialNetworkPhotoSource
    {
        public override string Name
        {
            get
            {
                return "Photosì";
            }
        }

        public override SocialNetwork CreateSocialNetwork()
        {
            // The network gets the directory's full path as a string.
            return new CalmeLioSocialNetwork(DiLandApp.Core.FileSystemEntries.DefaultLocalPhotoStorageDirectory.FullName);
        }

        public override IEnumerable<OrderViewStep> GetLoginViewSteps()
        {
            yield return new SocialNetworkUserNameAndPasswordLoginViewStep();
        }

        public override bool Login(OrderViewState viewState)
        {
            // A null or empty user name or password fails at once, without calling the network.
            if (!string.IsNullOrEmpty(viewState.SocialNetworkUserName)
                && !string.IsNullOrEmpty(viewState.SocialNetworkPassword))
            {
                // The cast throws if the state holds another network type, so it must be the
                // object CreateSocialNetwork built.
                var calmeLioSocialNetwork = (CalmeLioSocialNetwork)viewState.SocialNetwork;
                if (calmeLioSocialNetwork.Login(viewState.SocialNetworkUserName, viewState.SocialNetworkPassword))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
