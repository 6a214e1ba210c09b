/*
 * Defines a card-based source that yields a wait-until-connected step, a no-connection step and a
 * begin step in that order. It supports reloading photos and sorts items by DateTaken.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class FlashAirPhotoSource : PhotoSource
  {

    public override string Name
    {
      get { return "FlashAir"; }
    }

    public override bool SupportsReloadPhotos
    {
      get { return true; }
    }

    public override void ApplySort(Controls.MediaItemsControl mic)
    {
      mic.ApplySortByFunctions(false, false, x => x.DateTaken);
    }

    public override IEnumerable<OrderViewStep> GetViewSteps()
    {
      yield return new WaitUntilFlashAirIsConnectedViewStep();
      yield return new FlashAirNoConnectionViewStep();
      yield return new BeginFlashAirViewStep();
    }
  }
}
