/*
 * Runs the USB archive job for the current order, targeting the removable media directory held in
 * the view state and naming the archive from UsbArchiveName. It ends with the operation-completed
 * message. Unlike the disc step, it writes to removable media and sets its own final message.
 */
using ValnoRa.Base.Jobs;
using System.Windows.Media.Imaging;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ArchiveOnUsbViewStep : ExecuteJobViewStep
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

            return new ValnoRa.DiLand.Library.Jobs.ArchiveOnUsbJob(orderViewState.Order.Oid, directory, orderViewState.UsbArchiveName);
        }

        protected override string GetMessage()
        {
            return "S_Views_ArchiveOnUsb_Message";
        }


    }
}
