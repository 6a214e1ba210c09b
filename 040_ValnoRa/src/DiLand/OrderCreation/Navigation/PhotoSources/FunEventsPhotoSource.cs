/*
 * Reports the same events domain source and event mode as EventsPhotoSource, but yields a single
 * fun-event selection step with no password or directory check before it.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using DomainPhotoSource = ValnoRa.DiLand.Library.Domain.PhotoSource;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class FunEventsPhotoSource : PhotoSource
  {
    public FunEventsPhotoSource()
    {
      
    }

    public override string Name
    {
      get { return "Fun"; }
    }

    public override DomainPhotoSource? GetPhotoSource()
    {
      return DomainPhotoSource.EventsPhotos;
    }

    public override PhotoSourceMode GetPhotoSourceMode()
    {
      return PhotoSourceMode.Event;
    }

    public override IEnumerable<OrderViewStep> GetViewSteps()
    {
      yield return new SelectFunEventViewStep();
    }
  }
}
