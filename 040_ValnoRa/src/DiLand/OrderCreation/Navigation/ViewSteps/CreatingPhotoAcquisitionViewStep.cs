/*
 * Base for steps that run a job creating a photo acquisition. Pending changes are committed before
 * the subclass builds the job, and a handler on the job's Executed event completes the work. On
 * success, photos are exported and reloaded by the acquisition key, and that acquisition's photos
 * replace the view state's last-created list.
 */
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal abstract class CreatingPhotoAcquisitionViewStep : ExecuteJobViewStep
  {
    protected abstract CreatePhotoAcquisitionJob GetCreatePhotoAcquisitionJob();

    protected override Job GetJob()
    {
      OrderViewState v = ViewNavigator.ViewState;
      v.UnitOfWork.CommitChanges();

      var job = GetCreatePhotoAcquisitionJob();
      job.Executed += WhenJobExecuted;

      return job;
    }

    private void WhenJobExecuted(object sender, JobExecutedEventArgs e)
    {
      // A failed run, or a result of another type, leaves the view state unchanged.
      if (e.JobExecution.Succedeed)
      {
        var result = e.JobExecution.Result as CreatePhotoAcquisitionJobResult;
        if (result != null)
        {
          DiLandApp.Core.Server.ExportPhotos();
          DiLandApp.Core.Server.ReloadPhotosByAcquisitionKey(result.PhotoAcquisitionKey);

          EventPhotoAcquisition photoAcquisition = ViewNavigator.ViewState.UnitOfWork.GetObjectByKey<EventPhotoAcquisition>(result.PhotoAcquisitionKey);
          ViewNavigator.ViewState.LastCreatedPhotoAcquisitionPhotos.ReplaceWithRange(photoAcquisition.Photos);
        }
      }
    }
  }
}
