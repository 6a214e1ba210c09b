/*
 * Shows the envelope numbers processed for the order in a message held for 60 seconds, with no
 * step timeout and no cancel button. It is displayed only when the setting is on and at least one
 * number was collected.
 */
using ValnoRa.Base;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    public class OrderEnvelopeNumbersViewStep : OrderViewStep
    {
        #region Costruttori

        public OrderEnvelopeNumbersViewStep()
        {
            Title = "S_Views_OrderEnvelopeNumbers_Title";
            CanTimeout = false;
            ForceHideCancelOrderButton = true;
        }

        #endregion
        #region Metodi

        protected override Boolean Display()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            return DiLandApp.Core.Settings.DisplayOrderEnvelopeNumbers && viewState.ProcessedEnvelopeNumbers.Count > 0;
        }

        protected override FrameworkElement GetOrderContent()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            var envelopeNumbers = viewState.ProcessedEnvelopeNumbers;
            // Sorts the view state's own list in place; Distinct then drops repeats, so the
            // entries 7, 3, 7 are shown as "3, 7".
            envelopeNumbers.Sort();
            String envelopeNumbersText = String.Join(", ", envelopeNumbers.Distinct().ToArray());
            String message;
            // The one-number text is used when the list holds a single entry, and the multi text
            // otherwise.
            if (envelopeNumbers.Count == 1)
                message = viewState.LocManager.GetString("S_Views_OrderEnvelopeNumbers_One", envelopeNumbersText);
            else
                message = viewState.LocManager.GetString("S_Views_OrderEnvelopeNumbers_Multi", envelopeNumbersText);
            // No next view task is given to the message view.
            return new FinalMessageView(message, TimeSpan.FromSeconds(60), null);
        }

        #endregion
    }
}
