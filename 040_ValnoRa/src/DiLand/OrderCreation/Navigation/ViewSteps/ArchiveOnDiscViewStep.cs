/*
 * Offers disc archiving as a job step with the copy-photos image and the USB archive message.
 * GetJob reuses the USB archive job for the current order, but points it at the order's burn temp
 * directory instead of removable media and uses the view state's archive name.
 */
using ValnoRa.DiLand.WindowsApp;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ArchiveOnDiscViewStep : ExecuteJobViewStep
    {


        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Jobs", "CopyPhotos.png", false);
        }

        protected override Job GetJob()
        {
            OrderViewState orderViewState = this.ViewNavigator.ViewState;
            var directory = orderViewState.Order.BurnTempDirectory;

            return new ValnoRa.DiLand.Library.Jobs.ArchiveOnUsbJob(orderViewState.Order.Oid, directory, orderViewState.UsbArchiveName);
        }

        protected override string GetMessage()
        {
            return "S_Views_ArchiveOnUsb_Message";
        }
    }
}
