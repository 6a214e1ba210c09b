/*
 * Archives the current order's passport photos to the removable media directory through a
 * dedicated job. The step shows the copy-photos image and the USB archive message, and ends with
 * the operation-completed message.
 */
using ValnoRa.Base.Jobs;
using System.Windows.Media.Imaging;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ArchivePassportPhotosOnUsbViewStep : ExecuteJobViewStep
    {
        protected override string GetFinalMessage()
        {
            return "S_Messages_OperationCompleted";
        }

        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Jobs", "CopyPhotos.png", false);
        }

        protected override Job GetJob()
        {
            OrderViewState orderViewState = this.ViewNavigator.ViewState;
            var directory = orderViewState.RemovableMediaDirectory;

            // The archive name argument is passed as an empty string here, while the general USB
            // step passes the view state's UsbArchiveName.
            return new ValnoRa.DiLand.Library.Jobs.ArchivePassportPhotosOnUsbJob(orderViewState.Order.Oid, directory, string.Empty);
        }

        protected override string GetMessage()
        {
            return "S_Views_ArchiveOnUsb_Message";
        }
    }
}
