/*
 * Connects the order flow to Google Drive. It uses the base browser login steps and a static login
 * address, and it completes login from the address the browser returned.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.SocialNetworks;
using ValnoRa.Base;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class GoogleDriveSocialNetworkPhotoSource : SocialNetworkPhotoSource
  {
    #region Public Properties

    public override string Name
    {
      get
      {
        return "Google Drive";
      }
    }

    #endregion

    #region Public Methods

    public override SocialNetwork CreateSocialNetwork()
    {
      return new GoogleDriveSocialNetwork();
    }

    public override Uri GetLoginUri(SocialNetwork socialNetwork)
    {
      // The passed network is ignored, because the address comes from a static call.
      return GoogleDriveSocialNetwork.GetLoginUri();
    }

    public override IEnumerable<OrderViewStep> GetLoginViewSteps()
    {
      return GetWebBrowserLoginViewStepsByDotNet();
    }

    public override bool Login(OrderViewState viewState)
    {
      // No returned address means login has not finished, so the result is false without calling
      // the network.
      if(viewState.SocialNetworkLoginResultUri != null)
      {
        var googleDrive = (GoogleDriveSocialNetwork)viewState.SocialNetwork;
        if(googleDrive.Login(viewState.SocialNetworkLoginResultUri))
          return true;        
      }
      return false;
    }

    #endregion
  }
}
