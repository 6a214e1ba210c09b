/*
 * Connects the order flow to Flickr through the base browser login steps, with the login address
 * taken from the network object created by CreateSocialNetwork.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.SocialNetworks;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class FlickrSocialNetworkPhotoSource : SocialNetworkPhotoSource
  {
    #region Public Properties

    public override string Name
    {
      get
      {
        return "Flickr";
      }
    }

    #endregion

    #region Public Methods

    public override SocialNetwork CreateSocialNetwork()
    {
      return new FlickrSocialNetwork();
    }

    public override Uri GetLoginUri(SocialNetwork socialNetwork)
    {
      return ((FlickrSocialNetwork)socialNetwork).GetLoginUri();
    }

    public override IEnumerable<OrderViewStep> GetLoginViewSteps()
    {
      return GetWebBrowserLoginViewStepsByDotNet();
    }

    public override bool Login(OrderViewState viewState)
    {
      // Unlike the other sources here, login neither reads the returned address nor checks it for
      // null. It only needs the view state's network to be the one CreateSocialNetwork built, or
      // the cast throws.
      var flickr = (FlickrSocialNetwork)viewState.SocialNetwork;
      if(flickr.Login())
        return true;

      return false;
    }

    #endregion
  }
}
