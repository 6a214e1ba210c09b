/*
 * Connects the order flow to Facebook. Items are sorted by DateTaken and the base browser login
 * steps are reused. The address returned after login is checked both for denied access and for a
 * successful login.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.SocialNetworks;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class FacebookSocialNetworkPhotoSource : SocialNetworkPhotoSource
  {
    #region Public Properties

    public override string Name
    {
      get
      {
        return "Facebook";
      }
    }

    #endregion

    #region Public Methods

    public override void ApplySort(Controls.MediaItemsControl mic)
    {
      // Replaces the base class's sort, which passes no key function, with ordering by DateTaken.
      mic.ApplySortByFunctions(false, false, x => x.DateTaken);
    }

    public override SocialNetwork CreateSocialNetwork()
    {
      return new FacebookSocialNetwork();
    }

    public override Uri GetLoginUri(SocialNetwork socialNetwork)
    {
      // The argument is ignored, because the address comes from a static call on the network type.
      return FacebookSocialNetwork.GetLoginUri();
    }

    public override IEnumerable<OrderViewStep> GetLoginViewSteps()
    {
      return GetWebBrowserLoginViewStepsByDotNet();
    }

    public override bool IsAccessDenied(OrderViewState viewState)
    {
      // Both IsAccessDenied and Login return false until a result address exists, and the cast
      // needs the object from CreateSocialNetwork.
      if(viewState.SocialNetworkLoginResultUri != null)
      {
        var facebook = (FacebookSocialNetwork)viewState.SocialNetwork;
        if(facebook.IsAccessDenied(viewState.SocialNetworkLoginResultUri))
          return true;
      }
      return false;
    }

    public override bool Login(OrderViewState viewState)
    {
      if(viewState.SocialNetworkLoginResultUri != null)
      {
        var facebook = (FacebookSocialNetwork)viewState.SocialNetwork;
        if(facebook.Login(viewState.SocialNetworkLoginResultUri))
          return true;
      }
      return false;
    }

    #endregion
  }
}
