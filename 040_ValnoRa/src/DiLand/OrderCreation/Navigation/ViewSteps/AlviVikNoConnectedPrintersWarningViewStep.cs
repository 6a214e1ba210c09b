/*
 * Warns on AlviVik systems when the current order uses output channels that are not all available.
 * It offers a single Continue option that advances to the next view. It keeps the attention title,
 * hidden button bar and hidden common operations of a warning step, but has no Cancel choice.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Shows a warning if there aren't printers connected
    /// </summary>
    class AlviVikNoConnectedPrintersWarningViewStep : NextOperationViewStep
    {
        public AlviVikNoConnectedPrintersWarningViewStep()
        {
            Title = "S_Texts_Attention";
            DisplayButtonBar = false;
        }

        protected override bool ShowCommonOperations
        {
            get
            {
                return false;
            }
        }

        protected override bool Display()
        {
            // Outside AlviVik systems this warning never appears.
            if (WindowsApp.DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                var viewNavigator = ViewNavigator;
                var viewState = viewNavigator.ViewState;

                // True when at least one channel used by the order is unavailable, so the warning
                // appears; when every channel is available, the step is hidden.
                return !viewState.Order.AreAllUsedChannelsAvailable();
            }

            return false;
        }

        protected override string GetMessage()
        {
            return "S_Views_AlviVikNoConnectedPrintersWarning_Message";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Texts_Continue", () => ViewNavigator.ActivateNextView());
        }
    }
}
