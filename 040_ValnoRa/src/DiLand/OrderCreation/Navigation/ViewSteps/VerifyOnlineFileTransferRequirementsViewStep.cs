/*
 * Checks the online file transfer requirements in a fixed order and offers an optional back
 * button.
 */
using System.Collections.Generic;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class VerifyOnlineFileTransferRequirementsViewStep : VerifyRequirementsViewStep
    {
        private bool showButtons = true;

        public VerifyOnlineFileTransferRequirementsViewStep(bool showButtons = true)
        {
            this.showButtons = showButtons;
        }

        protected override string GetMessage()
        {
            // The first failing check decides the message. A kiosk that is offline and also has
            // expired updates shows only the internet message.
            if (!NetUtils.CheckForInternetConnection())
            {
                return "S_Messages_InternetConnectionIsRequired";
            }
            // An updates expiration date before today blocks the transfer. A date equal to today
            // still passes.
            if (DiLandApp.Core.Features.UpdatesExpirationDate < System.DateTime.Today)
            {
                return "S_Messages_ActiveUpdatesExpirationDateIsRequired";
            }

            if (!DiLandApp.Core.Features.OnlineFileTransfer)
            {
                return "S_Views_FatalErrorOrderCancellation_Message";
            }

            // Null means every requirement is met.
            return null;
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            // With showButtons false no items are yielded, so the user gets no button from this
            // step.
            if(showButtons)
                yield return new NextOperationItem("S_Buttons_ActivatePreviousView", () => ActivatePreviousViewOrCloseTab());
        }
    }
}
