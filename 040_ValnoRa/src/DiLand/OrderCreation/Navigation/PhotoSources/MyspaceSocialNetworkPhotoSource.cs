/*
 * Lets the user take Myspace photos after signing in through a web browser step.
 * CreateSocialNetwork builds the network object, and GetLoginUri asks it for the address where
 * sign-in starts. GetLoginViewSteps yields a single browser step. Login then hands the result
 * address stored in OrderViewState back to the same network object to finish sign-in.
 */
using System;
using System.Collections.Generic;

using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.SocialNetworks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    internal class MyspaceSocialNetworkPhotoSource : SocialNetworkPhotoSource
    {
        public override string Name
        {
            get
            {
                return "Myspace";
            }
        }

        public override SocialNetwork CreateSocialNetwork()
        {
            return new MyspaceSocialNetwork();
        }

        public override Uri GetLoginUri(SocialNetwork socialNetwork)
        {
            // The cast throws for any other network type, so the object passed in must come from
            // CreateSocialNetwork.
            var myspaceSocialNetwork = (MyspaceSocialNetwork)socialNetwork;
            return myspaceSocialNetwork.GetLoginUri();
        }

        public override IEnumerable<OrderViewStep> GetLoginViewSteps()
        {
            yield return new SocialNetworkWebBrowserLoginViewStep();
        }

        public override bool Login(OrderViewState viewState)
        {
            // If no result address has been recorded, login fails without calling the network.
            if (viewState.SocialNetworkLoginResultUri != null)
            {
                // The cast throws if the state holds another network type.
                var myspaceSocialNetwork = (MyspaceSocialNetwork)viewState.SocialNetwork;
                if (myspaceSocialNetwork.Login(viewState.SocialNetworkLoginResultUri))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
