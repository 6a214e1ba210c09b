/*
 * Builds the job that imports photos from the import parameters' source directory into a new
 * acquisition of the current event. It uses the participation, group, product and frame per
 * orientation, and tags from those parameters. The import strategy comes from application
 * settings. The shared base commits before the job runs and exports and reloads photos after a
 * successful run.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;
using ValnoRa.DiLand.WindowsApp;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class ImportingPhotosViewStep : CreatingPhotoAcquisitionViewStep
  {
    protected override CreatePhotoAcquisitionJob GetCreatePhotoAcquisitionJob()
    {
      OrderViewState v = ViewNavigator.ViewState;
      ImportEventPhotosParams importParams = v.ImportEventPhotosParams;

      return new ImportEventPhotosJob(
        v.UnitOfWork,
        DomainHelper.GetCurrentEvent(v.UnitOfWork),
        importParams.Name,
        importParams.Partecipation,
        importParams.SourceDirectory,
        importParams.Group,
        importParams.ProductForHorizontalPhotos,
        importParams.FrameForHorizontalPhotos,
        importParams.ProductForVerticalPhotos,
        importParams.FrameForVerticalPhotos,
        "",
        importParams.Tags)
      {
        Strategy = DiLandApp.Core.Settings.ImportEventPhotosStrategy
      };
    }

    protected override BitmapSource GetImage()
    {
      return GetImageHelper.GetImage("Jobs", "CopyPhotos.png", false);
    }

    protected override string GetMessage()
    {
      return "S_Views_ImportingPhotos_Message";
    }
  }
}
