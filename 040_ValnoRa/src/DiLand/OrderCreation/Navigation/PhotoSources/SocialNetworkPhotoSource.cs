/*
 * Base for sources that log in to an online network. GetViewSteps yields a step that creates the
 * network, then the subclass's login steps, then a step that loads albums. Subclasses supply the
 * network object and the login, and they may add a login address and an access-denied check. By
 * default the address is null and access is never denied. GetWebBrowserLoginViewStepsByDotNet
 * picks the Gecko login steps when .NET 4.6 is installed and the plain browser step otherwise.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.SocialNetworks;
using ValnoRa.Base;
using ValnoRa.Base.Helpers;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal abstract class SocialNetworkPhotoSource : PhotoSource
  {
    #region Public Methods

    public abstract SocialNetwork CreateSocialNetwork();

    public abstract IEnumerable<OrderViewStep> GetLoginViewSteps();

    public override void ApplySort(MediaItemsControl mic)
    {
      mic.ApplySortByFunctions(false, false);
    }

    public abstract bool Login(OrderViewState viewState);

    public virtual Uri GetLoginUri(SocialNetwork socialNetwork)
    {
      return null;
    }

    public override PhotoSourceMode GetPhotoSourceMode()
    {
      return PhotoSourceMode.SocialNetwork;
    }

    public override IEnumerable<OrderViewStep> GetViewSteps()
    {
      yield return new CreatingSocialNetworkViewStep();
      // Placing the login steps between creation and album loading means the network exists before
      // login and albums load only after it.
      foreach(var viewStep in GetLoginViewSteps())
        yield return viewStep;

      yield return new GetSocialNetworkAlbumsViewStep();
    }

    public virtual bool IsAccessDenied(OrderViewState viewState)
    {
      return false;
    }

    #endregion

    #region Protected Methods

    protected IEnumerable<OrderViewStep> GetWebBrowserLoginViewStepsByDotNet()
    {
      if(GetDotNetVersion.IsDotNetVersionInstalled(new Version("4.6")))
      {
        yield return new GeckoRequirementsViewStep();
        yield return new SocialNetworkGeckoWebBrowserLoginViewStep();
      }
      else
      {
        yield return new SocialNetworkWebBrowserLoginViewStep();
      }
    }

    #endregion
  }
}
