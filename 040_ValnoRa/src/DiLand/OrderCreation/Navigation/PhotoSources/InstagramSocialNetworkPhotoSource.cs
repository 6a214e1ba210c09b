/*
 * Connects the order flow to Instagram. Unlike the other social sources here, it always uses the
 * Gecko browser login steps, then checks the returned address for denied access and for a
 * successful login.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.SocialNetworks;
using ValnoRa.Base;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class InstagramSocialNetworkPhotoSource : SocialNetworkPhotoSource
  {
    #region Public Properties

    public override string Name
    {
      get
      {
        return "Instagram";
      }
    }

    #endregion

    #region Public Methods

    public override SocialNetwork CreateSocialNetwork()
    {
      return new InstagramSocialNetwork();
    }

    public override Uri GetLoginUri(SocialNetwork socialNetwork)
    {
      return InstagramSocialNetwork.GetLoginUri();
    }

    /// <summary>
    /// Skips the base helper's .NET version check, so the Gecko requirements step runs even where
    /// that helper would choose the other browser step.
    /// </summary>
    public override IEnumerable<OrderViewStep> GetLoginViewSteps()
    {
      yield return new GeckoRequirementsViewStep();
      yield return new SocialNetworkGeckoWebBrowserLoginViewStep();
    }

    public override bool IsAccessDenied(OrderViewState viewState)
    {
      // Both checks return false while no result address is stored, and the cast needs the object
      // from CreateSocialNetwork.
      if(viewState.SocialNetworkLoginResultUri != null)
      {
        var Instagram = (InstagramSocialNetwork)viewState.SocialNetwork;
        if(Instagram.IsAccessDenied(viewState.SocialNetworkLoginResultUri))
          return true;
      }
      return false;
    }

    public override bool Login(OrderViewState viewState)
    {
      if(viewState.SocialNetworkLoginResultUri != null)
      {
        var Instagram = (InstagramSocialNetwork)viewState.SocialNetwork;
        if(Instagram.Login(viewState.SocialNetworkLoginResultUri))
          return true;
      }
      return false;
    }

    #endregion
  }
}
