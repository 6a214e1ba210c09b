/*
 * Builds a job that duplicates the photos found by the last event photo search into a new
 * acquisition of the current event. The name, group, product and frame per orientation, and tags
 * come from the import parameters. The base class commits first and handles export and reload.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class DuplicatingEventPhotosViewStep : CreatingPhotoAcquisitionViewStep
  {
    protected override CreatePhotoAcquisitionJob GetCreatePhotoAcquisitionJob()
    {
      OrderViewState v = ViewNavigator.ViewState;
      ImportEventPhotosParams importParams = v.ImportEventPhotosParams;

      // Unlike the import step, the source is the search result rather than a directory.
      var job = new DuplicateEventPhotosJob(
        v.UnitOfWork,
        DomainHelper.GetCurrentEvent(v.UnitOfWork),
        importParams.Name,
        v.SearchEventPhotosParams.FoundPhotos,
        importParams.Group,
        importParams.ProductForHorizontalPhotos,
        importParams.FrameForHorizontalPhotos,
        importParams.ProductForVerticalPhotos,
        importParams.FrameForVerticalPhotos,
        importParams.Tags);

      return job;
    }

    protected override BitmapSource GetImage()
    {
      return GetImageHelper.GetImage("Jobs", "CopyPhotos.png", false);
    }

    protected override string GetMessage()
    {
      return "S_Views_DuplicatingEventPhotos_Message";
    }
  }
}
