/*
 * Shows a localized final message and passes the view a timeout and the view task that follows it.
 * The key from GetMessage is localized, and the resulting text is used to pick the timeout.
 * Subclasses override GetMessage, GetNextViewTask or GetTimeoutByMessage to change the text, the
 * follow-up or the delay. The step's own timeout is turned off, and the chosen timeout goes to the
 * view instead.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class FinalMessageViewStep : FullControlViewStep
    {
        #region Campi

        private readonly String message;
        private readonly TimeSpan? timeoutByMessage;

        #endregion

        #region Costruttori

        public FinalMessageViewStep(String message = "S_Views_FinalMessage_Message", TimeSpan? timeoutByMessage = null)
        {
            CanTimeout = false;
            this.message = message;
            this.timeoutByMessage = timeoutByMessage;
        }

        #endregion
        #region Metodi

        protected virtual String GetMessage()
        {
            return message;
        }

        protected virtual OrderViewTask GetNextViewTask()
        {
            return ViewNavigator.ViewState.AfterFinalMessageViewTask;
        }

        protected override FrameworkElement GetOrderContent()
        {
            var text = ViewNavigator.ViewState.LocManager.GetString(GetMessage());
            // The timeout is measured on the localized text, so the same key can get different
            // delays in different languages.
            TimeSpan timeout = GetTimeoutByMessage(text);
            return new FinalMessageView(text, timeout, GetNextViewTask());
        }

        /// <summary>
        /// An explicit timeout always wins. After that, system flags are checked in order: 1 s, 5 s
        /// and 1 s. Longer texts then get 0.08 s per character, so a 250-character text lasts 20 s.
        /// After that come 10 s for the GDO flag and 5 s otherwise; note that a text of exactly 200
        /// characters still takes those fixed values.
        /// </summary>
        protected virtual TimeSpan GetTimeoutByMessage(String message)
        {
            if (timeoutByMessage != null)
                return timeoutByMessage.Value;
            else if (DiLandApp.Core.SystemSettings.IsAlviVik)
                return TimeSpan.FromSeconds(1.0);
            else if (DiLandApp.Core.SystemSettings.IsDradaRixClient)
                return TimeSpan.FromSeconds(5.0);
            else if (DiLandApp.Core.SystemSettings.UsedByOperator)
                return TimeSpan.FromSeconds(1.0);
            else if (message.Length > 200)
                return TimeSpan.FromSeconds(0.08 * (Double)message.Length);
            else if (DiLandApp.Core.SystemSettings.IsCalmeLioGDO)
                return TimeSpan.FromSeconds(10);
            return TimeSpan.FromSeconds(5);
        }

        #endregion
    }
}
