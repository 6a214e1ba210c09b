/*
 * Picks the message shown after an order is processed by running a chain of checks in which the
 * first match wins. Card payment on the SL server comes first, then the order confirmation modes,
 * then screen text from any output profile used, then the configured processed message, and last
 * the system flag fallbacks. IsLocalPrintOnly and UsedOutputProfileKeys are static, so every
 * instance shares them, and nothing in this class writes to them.
 */
using static ValnoRa.Base.Lang;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class OrderProcessedViewStep : FinalMessageViewStep
    {
        #region Campi statici

        /// <summary>
        /// Read only in the GDO flag branch, where it picks the text shown for orders that are
        /// printed locally only.
        /// </summary>
        public static Boolean IsLocalPrintOnly = false;
        /// <summary>
        /// Keys of the output profiles used; the first one in the collection whose profile has
        /// screen text supplies the message.
        /// </summary>
        public static ICollection<Int32> UsedOutputProfileKeys = new List<Int32>();

        #endregion

        #region Costruttori

        public OrderProcessedViewStep() : base("S_Views_FinalMessage_Message")
        {
        }

        #endregion
        #region Metodi

        protected override string GetMessage()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            if (viewState.PayWithCreditCardOnSLServer)
                return LocManager.GetString("S_Views_ProcessConfirmation_CreditCardOnSLServer");

            // OkAndPrintA4 gives the description text only when the order was not paid by card.
            // With card payment the check falls through to the branches below.
            if (viewState.GetOrderConfirmationMode() == WindowsApp.OrderConfirmationMode.OkAndPrintA4 && !ViewNavigator.ViewState.PaidByCreditCard)
                return LocManager.GetString("S_Views_ProcessConfirmation_Description");
            else if (viewState.GetOrderConfirmationMode() == OrderConfirmationMode.CloseKisOrder)
            {
                // Custom confirmation text comes first, then the paid-by-card text, and otherwise
                // the description.
                if (DiLandApp.Core.Settings.ProcessConfirmationCustomText.HasContent())
                    return DiLandApp.Core.Settings.ProcessConfirmationCustomText;
                else if (ViewNavigator.ViewState.PaidByCreditCard)
                    return LocManager.GetString("S_Views_ProcessConfirmation_PaidByCreditCard");
                return LocManager.GetString("S_Views_ProcessConfirmation_Description");
            }
            else if (viewState.HasOrderConfirmationModeWithDelayedProcess)
            {
                // Without custom text, every delayed-process mode ends at the same description
                // text; the branches differ only in which mode they test.
                if (DiLandApp.Core.Settings.ProcessConfirmationCustomText.HasContent())
                    return DiLandApp.Core.Settings.ProcessConfirmationCustomText;
                else if (viewState.GetOrderConfirmationMode() == OrderConfirmationMode.OkAndDeliver)
                    return LocManager.GetString("S_Views_ProcessConfirmation_Description");
                else if (viewState.GetOrderConfirmationMode() == OrderConfirmationMode.OkAndDeliverAndPrintA4)
                    return LocManager.GetString("S_Views_ProcessConfirmation_Description");
                else
                    return LocManager.GetString("S_Views_ProcessConfirmation_Description");
            }
            if (UsedOutputProfileKeys != null && UsedOutputProfileKeys.Count > 0)
            {
                // A separate XPO session loads each profile by key and is disposed when the loop
                // exits, including on an early return. Keys with no matching profile are skipped.
                using (var unitOfWork = new DevExpress.Xpo.Session())
                {
                    foreach (var outputProfileKey in UsedOutputProfileKeys.ToList())
                    {
                        var outputProfile = unitOfWork.GetObjectByKey<OutputProfile>(outputProfileKey);
                        if (outputProfile != null && outputProfile.MessageOnScreenForOrderProcessed.HasContent())
                        {
                            return outputProfile.MessageOnScreenForOrderProcessed;
                        }
                    }
                }
            }
            // Fallbacks in order: the configured processed message, then fixed texts chosen by
            // system flag, and finally the default message key.
            var customText = DiLandApp.Core.Settings.OrderProcessedMessage;
            if (StringUtils.HasContent(customText))
                return customText;
            else if (DiLandApp.Core.Settings.IsValnetix)
                return "L'ordine è stato completato.\\n\\nRecarsi cortesemente alla cassa per ritirare lo scontrino.\\n\\nGrazie per aver scelto Valnetix!";
            else if (DiLandApp.Core.SystemSettings.IsCalmeLioGDO)
            {
                if (IsLocalPrintOnly)
                    return "Prendi le tue foto e riponile nella busta che trovi a lato della stampante, ritira lo scontrino e recati alla cassa per effettuare il pagamento";
                else
                    return "Ordine processato, ritira la scontrino come promemoria";
            }
            else if (DiLandApp.Core.SystemSettings.IsAlviVik)
                return "S_Messages_OperationCompleted";
            else
                return "S_Views_OrderProcessed_Message";
        }

        #endregion
    }
}
