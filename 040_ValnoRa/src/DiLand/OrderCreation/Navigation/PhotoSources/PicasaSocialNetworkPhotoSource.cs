namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System;
    using System.Collections.Generic;
    using ValnoRa.Base;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.SocialNetworks;

    /// <summary>
    /// Defines a photo source for logging into a social network and downloading the photos from there.
    /// </summary>
    internal class PicasaSocialNetworkPhotoSource : SocialNetworkPhotoSource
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
                return "Picasa";
            }
        }

        /// <summary>
        /// Creates the <see cref="SocialNetwork"/> instance.
        /// </summary>
        /// <returns>
        /// The <see cref="SocialNetwork"/> instance.
        /// </returns>
        public override SocialNetwork CreateSocialNetwork()
        {
            return new PicasaSocialNetwork();
        }

        /// <summary>
        /// Gets the sequence of view steps that are necessary to login the user.
        /// </summary>
        /// <returns>
        /// The sequence of view steps.
        /// </returns>
        public override IEnumerable<OrderViewStep> GetLoginViewSteps()
        {
            // The credentials are collected here and read back in Login through viewState.
            yield return new SocialNetworkUserNameAndPasswordLoginViewStep();
        }

        /// <summary>
        /// Logins the user.
        /// </summary>
        /// <param name="viewState">State of the associated view.</param>
        /// <returns>
        ///   <c>true</c> if the user was succesfully logged in; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// This method can be called only after the <see cref="PhotoSource.GetViewSteps"/> method has been called.
        /// </remarks>
        public override Boolean Login(OrderViewState viewState)
        {
            // An empty or missing user name or password fails without contacting the service.
            if (!String.IsNullOrEmpty(viewState.SocialNetworkUserName))
            {
                if (!String.IsNullOrEmpty(viewState.SocialNetworkPassword))
                {
                    // The cast assumes that the instance came from CreateSocialNetwork of this
                    // class.
                    PicasaSocialNetwork socialNetwork = (PicasaSocialNetwork)viewState.SocialNetwork;
                    if (socialNetwork.Login(viewState.SocialNetworkUserName, viewState.SocialNetworkPassword))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
