/*
 * Shows a notice that never times out when the order uses a DiLand output profile whose connection
 * is unavailable. Common operations are hidden, so the single Continue item, which activates the
 * next view, is the only way forward.
 */
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class NotifyLocalSynchronizationNetworkConnectionViewStep : NextOperationViewStep
    {
        public NotifyLocalSynchronizationNetworkConnectionViewStep()
        {
            CanTimeout = false;
        }

        protected override bool ShowCommonOperations
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Only the first DiLand profile among the order's used output profiles is checked. An
        /// order that uses none of them never shows this step.
        /// </summary>
        protected override bool Display()
        {
            UnitOfWork unitOfWork = new UnitOfWork();
            var viewState = ViewNavigator.ViewState;
            var order = viewState.Order;
            var outputProfile = order
                  .GetUsedOutputProfiles()
                  .OfType<DiLandOutputProfile>().FirstOrDefault();

            if (outputProfile == null)
                return false;

            return !outputProfile.IsConnectionAvailable();
        }

        protected override string GetMessage()
        {
            return "S_Views_NotifyLocalSynchronizationNetworkConnection_Message";
        }

        protected override IEnumerable<ValnoRa.DiLand.OrderCreation.Navigation.Views.NextOperationItem> GetNextOperationItems()
        {
            // The lambda runs only when the user picks the item, so navigation waits for that
            // choice.
            yield return new NextOperationItem(
                "S_Texts_Continue", 
                () => ViewNavigator.ActivateNextView());
        }
    }
}
