/*
 * Asks for a name for the USB archive and stores it in the view state.
 */
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class UsbArchiveNameViewStep : InputValueViewStep
    {
        public UsbArchiveNameViewStep()
        {
            Title = "S_Views_UsbArchiveName_Title";
        }

        protected override string GetHeader()
        {
            return "S_Views_UsbArchiveName_Header";
        }

        protected override bool OnInputValue(System.Windows.DependencyObject owner, string value)
        {
            // An empty name does not advance directly. The operator is asked to confirm, and
            // confirming activates the next view with UsbArchiveName left as it was.
            if (string.IsNullOrEmpty(value))
            {
                ViewUtils.ShowConfirmation(owner, "S_Views_UsbArchiveName_ArchiveNameIsEmpty", () =>
                {
                    ViewNavigator.ActivateNextView();
                });

                return false;
            }

            ViewNavigator.ViewState.UsbArchiveName = value;
            return true;
        }
    }
}
