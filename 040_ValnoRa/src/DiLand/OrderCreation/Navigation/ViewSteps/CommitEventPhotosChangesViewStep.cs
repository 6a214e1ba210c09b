/*
 * Stops the photo loader and saves each loaded event photo item, collecting the photos whose save
 * reported a change and marking every unexamined photo as examined. Changed photos get a version
 * bump, the corrected flag and one shared update key, and are then committed. They are reloaded
 * directly when running as server, or through the server by that key otherwise. Nothing runs when
 * there is no loader.
 */
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class CommitEventPhotosChangesViewStep : ExecuteRelayJobViewStep
  {
    private readonly bool saveVisibleProperty;

    public CommitEventPhotosChangesViewStep(bool saveVisibleProperty)
    {
      this.saveVisibleProperty = saveVisibleProperty;
    }

    protected override void OnExecute()
    {
      OrderViewState v = ViewNavigator.ViewState;

      if (v.PhotoLoader != null)
      {
        v.PhotoLoader.Stop();

        var photos = new List<EventPhoto>();
        bool changedExamined = false;
        bool hasToExportPhotosToClient = false;
        foreach (EventPhotoItem pi in v.PhotoLoader.Items.FilterByType<EventPhotoItem>())
        {
          bool changed = pi.Save(saveVisibleProperty);
          if (changed)
            photos.Add(pi.EventPhoto);

          if (pi.HasToExportPhotosToClient)
            hasToExportPhotosToClient = true;

          if (!pi.EventPhoto.Examined)
          {
            pi.EventPhoto.Examined = true;
            changedExamined = true;
          }
        }

        if (photos.Count > 0)
        {
          // One key per commit, so a client can ask the server to reload exactly this batch.
          string updateKey = System.Guid.NewGuid().ToString();
          foreach (var p in photos)
          {
            p.Version++;
            p.Corrected = true;
            p.UpdateKey = updateKey;
          }

          v.UnitOfWork.CommitChanges();
          if (DiLandRepository.Current.IsServer)
            DiLandApp.Core.PhotoLoader.ReloadUpdatedPhotos(photos);
          else
            DiLandApp.Core.Server.ReloadPhotosByUpdateKey(updateKey);
        }
        else if (changedExamined)
          v.UnitOfWork.CommitChanges();

        // Export is requested once if any item asked for it.
        if (hasToExportPhotosToClient)
          DiLandApp.Core.Server.ExportPhotos();
      }
    }
  }
}
