/*
 * Sends the receipt email as a retryable job, shown only when the user chose email in
 * ViewState.SendReceiptByEmail. GetJob reads the address and HTML body stored on the order by the
 * earlier steps, plus the localized subject. It wraps a call to the core's SendReceiptByEmail in a
 * RelayJob, and the final message is a generic completion text.
 */
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Jobs;
using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Performs the email sending
    /// </summary>
    class PerformSendReceiptByEmailViewStep : ExecuteJobViewStep
    {
        #region public override bool CanRetry

        public override bool CanRetry
        {
            get
            {
                return true;
            }
        }

        #endregion //public override bool CanRetry

        #region protected override bool Display()

        protected override bool Display()
        {
            return ViewNavigator.ViewState.SendReceiptByEmail;
        }

        #endregion //protected override bool Display()

        #region protected override string GetFinalMessage()

        protected override string GetFinalMessage()
        {
            return "S_Messages_OperationCompleted";
        }

        #endregion //protected override string GetFinalMessage()

        #region protected override Job GetJob()

        protected override Job GetJob()
        {
            var viewState = ViewNavigator.ViewState;
            // Address, body and subject are read when the job is built and captured by the lambda,
            // so later changes to the order do not reach this email.
            var email = viewState.Order.SendReceiptByEmailAddress;
            var body = viewState.Order.SendReceiptByEmailBody;
            var subject = LocManager.GetString("S_Texts_SendReceiptByEmail_Subject");

            Action action = () => WindowsApp.DiLandApp.Core.SendReceiptByEmail(new WindowsApp.DiLandAppCoreBase.SendReceiptByEmailArgs()
            {
                Subject = subject,
                Body = body,
                To = email,
                DisplayName = null
            });

            return new RelayJob(action);
        }

        #endregion //protected override Job GetJob()
    }
}
