/*
 * Notification shown on the way to USB archiving that tells the user how many megabytes the
 * archive needs; its back button is forced hidden.
 */
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ArchiveOnUsbSpaceNotificationViewStep : NotificationViewStep
    {
        public ArchiveOnUsbSpaceNotificationViewStep()
        {
            this.Title = "S_Views_BurnSpaceNotification_Title";
            this.ForceHideActivatePreviousViewButton = true;
        }

        protected override string GetMessage()
        {
            OrderViewState viewState = this.ViewNavigator.ViewState;

            // Zero means no size is known yet, so the order's burn temp directory is measured in
            // megabytes and the result is cached on the view state. A non-zero value left by an
            // earlier step, such as the space calculation step, is shown as is.
            if (viewState.RemovableMediaDirectoryRequiredSpaceInMb == 0)
            {
                viewState.RemovableMediaDirectoryRequiredSpaceInMb = viewState.Order.BurnTempDirectory.GetLength(FileSystemLengthUnit.Megabytes);
            }

            return this.ViewNavigator.ViewState.LocManager.GetString("S_Views_ArchiveOnUsbSpaceNotification_RequiredSpace", viewState.RemovableMediaDirectoryRequiredSpaceInMb);
        }
    }
}
