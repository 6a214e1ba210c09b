/*
 * Describes the password-protected events source. It reports the events domain source and event
 * mode, then yields steps that ask for the configured password, verify the events directory, show
 * a not-found step and let the user pick an event.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.WindowsApp;
using DomainPhotoSource = ValnoRa.DiLand.Library.Domain.PhotoSource;

namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
  internal class EventsPhotoSource : PhotoSource
  {
    public EventsPhotoSource()
    {
      
    }

    public override string Name
    {
      get { return "Events"; }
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
      // The password and the directory path are read only when enumeration reaches these lines, so
      // a settings change made before then is used.
      yield return new TypeProtectedPhotoSourcesPasswordViewStep(DiLandApp.Core.Settings.EventsDirectoryPassword);
      yield return new VerifyPhotoSourceDirectoryViewStep(DiLandApp.Core.GetEventsDirectory().FullName);
      yield return new PhotoSourceDirectoryNotFoundViewStep();
      yield return new SelectEventViewStep();
    }
  }
}
