/*
 * Connects the order flow to Google Photos. Items are sorted by DateTaken, the login address is
 * static, the base browser login steps are reused, and login completes from the address the
 * browser returned.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.SocialNetworks;
using ValnoRa.Base;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class GooglePhotosSocialNetworkPhotoSource : SocialNetworkPhotoSource
  {
    #region Public Properties

    public override string Name
    {
      get
      {
        return "Google Photos";
      }
    }

    #endregion

    #region Public Methods

    public override void ApplySort(Controls.MediaItemsControl mic)
    {
      // Overrides the base sort, which passes no key function, so that items are ordered by
      // DateTaken.
      mic.ApplySortByFunctions(false, false, x => x.DateTaken);
    }

    public override SocialNetwork CreateSocialNetwork()
    {
      return new GooglePhotosSocialNetwork();
    }

    public override Uri GetLoginUri(SocialNetwork socialNetwork)
    {
      return GooglePhotosSocialNetwork.GetLoginUri();
    }

    public override IEnumerable<OrderViewStep> GetLoginViewSteps()
    {
      return GetWebBrowserLoginViewStepsByDotNet();
    }

    public override bool Login(OrderViewState viewState)
    {
      // Login stays false until the browser step has stored a result address, and the cast
      // requires the network made by CreateSocialNetwork.
      if(viewState.SocialNetworkLoginResultUri != null)
      {
        var googlePhotos = (GooglePhotosSocialNetwork)viewState.SocialNetwork;
        if(googlePhotos.Login(viewState.SocialNetworkLoginResultUri))
          return true;
      }
      return false;
    }

    #endregion
  }
}
