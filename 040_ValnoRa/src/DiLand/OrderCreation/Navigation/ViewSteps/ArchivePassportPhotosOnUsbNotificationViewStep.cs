/*
 * Shows a fixed localized notice ahead of archiving passport photos to USB, with the back button
 * forced hidden so the user cannot go back from it.
 */
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ArchivePassportPhotosOnUsbNotificationViewStep : NotificationViewStep
    {
        public ArchivePassportPhotosOnUsbNotificationViewStep()
        {
            this.ForceHideActivatePreviousViewButton = true;
        }

        protected override string GetMessage()
        {
            return this.ViewNavigator.ViewState.LocManager.GetString("S_Views_ArchivePassportPhotosOnUsbNotification_Message");
        }
    }
}
