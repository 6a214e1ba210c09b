/*
 * Offers Yes and No buttons asking whether the receipt goes by email, shown only when email
 * receipts are enabled in settings. Both buttons lead into Continue with the answer, which stores
 * it in ViewState.SendReceiptByEmail for the later email steps and advances to the next view. A
 * Yes answer also needs an internet connection and an unexpired updates date; a failed check shows
 * a message and keeps the user on this step.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Collections.Generic;
using System;
using static ValnoRa.Base.Lang;
using System.Windows;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Asks if receipt shall be sent by email
    /// </summary>
    class AskForSendReceiptByEmailViewStep : NextOperationViewStep
    {
        public AskForSendReceiptByEmailViewStep()
            : base()
        {
            Title = "S_Views_SendReceiptByEmail_TypeYourEmail_Title";
            DisplayButtonBar = true;
            ForceHideActivateNextViewButton = true;
        }

        #region protected override bool ShowCommonOperations

        /// <summary>
        /// Hides the common operations, so the step's own choices are Yes and No.
        /// </summary>
        protected override bool ShowCommonOperations
        {
            get
            {
                return false;
            }
        }

        #endregion //protected override bool ShowCommonOperations

        #region protected override bool Display()

        protected override bool Display()
        {
            return WindowsApp.DiLandApp.Core.Settings.SendReceiptByEmail;
        }

        #endregion //protected override bool Display()

        #region protected override string GetMessage()

        protected override string GetMessage()
        {
            return "S_Views_SendReceiptByEmail_Message";
        }

        #endregion //protected override string GetMessage()

        #region protected override IEnumerable<NextOperationItem> GetNextOperationItems()

        /// <summary>
        /// Gets the operations for different cases
        /// </summary>
        /// <returns>Returns the operations</returns>
        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Texts_Yes", () =>
            {
                Continue(true);
            });

            yield return new NextOperationItem("S_Texts_No", () =>
            {
                Continue(false);
            });
        }

        #endregion //protected override IEnumerable<NextOperationItem> GetNextOperationItems()

        #region private void Continue()

        /// <summary>
        /// Continues with the next view step
        /// </summary>
        private void Continue(bool response)
        {
            // Stored before validation: after a failed check the flag stays true, and pressing No
            // afterwards overwrites it with false and advances.
            ViewNavigator.ViewState.SendReceiptByEmail = response;

            if (response)
            {
                if (!NetUtils.CheckForInternetConnection())
                {
                    ViewUtils.ShowMessage(View, "S_Messages_InternetConnectionIsRequired");
                    return;
                }

                // Compared against today's date without a time, so an expiry of today still passes
                // and an expiry of yesterday blocks.
                if (WindowsApp.DiLandApp.Core.Features.UpdatesExpirationDate < DateTime.Today)
                {
                    ViewUtils.ShowMessage(View, "S_Messages_ActiveUpdatesExpirationDateIsRequired");
                    return;
                }
            }

            // Reached for No, or for Yes once both checks have passed.
            ViewNavigator.ActivateNextView();
        }

        #endregion //private void Continue()
    }
}
