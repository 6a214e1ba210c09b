namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
    using System;
    using System.Collections.Generic;
    using ValnoRa.Base;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
    using ValnoRa.DiLand.OrderCreation.Navigation.Views;
    using ValnoRa.DiLand.SocialNetworks;

    /// <summary>
    /// Defines a photo source for logging into Microsoft Live and downloading the photos from there.
    /// </summary>
    internal class LiveSocialNetworkPhotoSource : SocialNetworkPhotoSource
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
                // This fixed identifier is different from the class name and should not be
                // localized.
                return "OneDrive";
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
            return new OneDriveSocialNetwork();
        }

        /// <summary>
        /// Gets the login url.
        /// </summary>
        /// <param name="socialNetwork">The social network.</param>
        /// <returns>
        /// The login url.
        /// </returns>
        public override Uri GetLoginUri(SocialNetwork socialNetwork)
        {
            // The login address does not depend on the given instance, because the static address
            // is always returned.
            return OneDriveSocialNetwork.GetLoginUri();
        }

        /// <summary>
        /// Gets the sequence of view steps that are necessary to login the user.
        /// </summary>
        /// <returns>
        /// The sequence of view steps.
        /// </returns>
        public override IEnumerable<OrderViewStep> GetLoginViewSteps()
        {
            // Login is done in the embedded .NET web browser, which fills
            // SocialNetworkLoginResultUri when it finishes.
            return this.GetWebBrowserLoginViewStepsByDotNet();
        }

        /// <summary>
        /// Determines whether the user has denied the access.
        /// </summary>
        /// <param name="viewState">State of the associated view.</param>
        /// <returns>
        ///   <c>true</c> if the user has denied the access; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// This method can be called only after the <see cref="PhotoSource.GetViewSteps"/> method has been called.
        /// </remarks>
        public override Boolean IsAccessDenied(OrderViewState viewState)
        {
            // With no result URI yet, the method reports that access was not denied.
            if (viewState.SocialNetworkLoginResultUri != null)
            {
                // The cast assumes that viewState.SocialNetwork was created by CreateSocialNetwork
                // of this class. Any other type throws InvalidCastException.
                OneDriveSocialNetwork socialNetwork = (OneDriveSocialNetwork)viewState.SocialNetwork;

                if (socialNetwork.IsAccessDenied(viewState.SocialNetworkLoginResultUri))
                {
                    return true;
                }
            }

            return false;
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
            // A missing result URI counts as a failed login and does not throw.
            if (viewState.SocialNetworkLoginResultUri != null)
            {
                // This cast has the same precondition as in IsAccessDenied: the instance must be a
                // OneDriveSocialNetwork.
                OneDriveSocialNetwork socialNetwork = (OneDriveSocialNetwork)viewState.SocialNetwork;

                if (socialNetwork.Login(viewState.SocialNetworkLoginResultUri))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
