/*
 * Copies selected photos to USB. GetJob builds a job that takes the order's burn temp directory as
 * its source and the removable media directory from the view state as its target, and passes it an
 * archive name. The step uses the same copy-photos image, progress message and completion message
 * as the other USB steps.
 */
using ValnoRa.DiLand.WindowsApp;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ArchiveToUsbSelectedPhotosViewStep : ExecuteJobViewStep
    {
        protected override string GetFinalMessage()
        {
            return "S_Messages_OperationCompleted";
        }

        protected override System.Windows.Media.Imaging.BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Jobs", "CopyPhotos.png", false);
        }

        protected override ValnoRa.Base.Jobs.Job GetJob()
        {
            var viewState = this.ViewNavigator.ViewState;

            var usbArchiveName = viewState.UsbArchiveName;

            usbArchiveName = string.Empty;

            return new ValnoRa.DiLand.Library.Jobs.ArchiveToUsbSelectedPhotosJob(viewState.Order.BurnTempDirectory, viewState.RemovableMediaDirectory, usbArchiveName);
        }

        protected override string GetMessage()
        {
            return "S_Views_ArchiveOnUsb_Message";
        }
    }
}
