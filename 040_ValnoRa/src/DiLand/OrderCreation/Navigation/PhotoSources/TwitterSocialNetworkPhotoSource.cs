/*
 * Twitter photo source that creates the Twitter client, logs in through a .NET web-browser view
 * flow, and completes login from the result URI that flow leaves in the view state.
 */
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.SocialNetworks;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
	internal class TwitterSocialNetworkPhotoSource : SocialNetworkPhotoSource
	{
		public override string Name
		{
			get { return "Twitter"; }
		}

		public override SocialNetwork CreateSocialNetwork()
		{
			// Lanrenex systems use a separate pair of consumer credentials.
			if (DiLandApp.Core.SystemSettings.IsLanrenex)
				return new TwitterSocialNetwork("YOUR_TWITTER_CONSUMER_KEY_ALT", "YOUR_TWITTER_CONSUMER_SECRET_ALT");

			return new TwitterSocialNetwork("YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
		}

		public override Uri GetLoginUri(SocialNetwork socialNetwork)
		{
			// The cast assumes the network was created by CreateSocialNetwork above.
			return ((TwitterSocialNetwork)socialNetwork).GetLoginUri();
		}

		public override IEnumerable<OrderViewStep> GetLoginViewSteps()
		{
			return GetWebBrowserLoginViewStepsByDotNet();
		}

		public override bool Login(OrderViewState viewState)
		{
			// Login succeeds only if the browser step stored a result URI and the network accepts
			// it; otherwise it returns false.
			if (viewState.SocialNetworkLoginResultUri != null)
			{
				var socialNetwork = ((TwitterSocialNetwork)viewState.SocialNetwork);
				if (socialNetwork.Login(viewState.SocialNetworkLoginResultUri))
					return true;
			}

			return false;
		}
	}
}
