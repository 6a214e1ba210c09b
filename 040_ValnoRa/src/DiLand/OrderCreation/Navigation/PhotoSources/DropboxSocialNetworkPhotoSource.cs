/*
 * Connects the order flow to Dropbox: it creates the network object, asks that object for the
 * login address, reuses the base class's browser login steps and completes login from the address
 * the browser returned.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.SocialNetworks;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class DropboxSocialNetworkPhotoSource : SocialNetworkPhotoSource
  {
    #region Public Properties

    public override string Name
    {
      get
      {
        return "Dropbox";
      }
    }

    #endregion

    #region Public Methods

    public override SocialNetwork CreateSocialNetwork()
    {
      return new DropboxSocialNetwork();
    }

    public override Uri GetLoginUri(SocialNetwork socialNetwork)
    {
      // The argument must be the object made by CreateSocialNetwork, because the cast throws for
      // any other network type.
      return ((DropboxSocialNetwork)socialNetwork).GetLoginUri();
    }

    public override IEnumerable<OrderViewStep> GetLoginViewSteps()
    {
      return GetWebBrowserLoginViewStepsByDotNet();
    }

    public override bool Login(OrderViewState viewState)
    {
      // With no returned address yet, login gives false without calling the network.
      if(viewState.SocialNetworkLoginResultUri != null)
      {
        var dropbox = (DropboxSocialNetwork)viewState.SocialNetwork;
        if(dropbox.Login(viewState.SocialNetworkLoginResultUri))
          return true;
      }
      return false;
    }

    #endregion
  }
}
