/*
 * Hands control to a Moneygram run on the LanleDor device and moves on only when its
 * MoneygramFinished event arrives. OnExecute subscribes to the event, clears the main window's
 * Topmost flag and starts the run. The handler unsubscribes and logs the outcome, then restores
 * Topmost and focus and activates the next view. Both halves run through the view's dispatcher.
 */
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Windows;
using LanleDor;
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class MoneygramViewStep : ExecuteRelayJobViewStep
    {
        private readonly Logger moneygramLogger;

        public MoneygramViewStep()
        {
            // Time-outs are disabled for this step; its end is signalled by MoneygramFinished.
            CanTimeout = false;
            moneygramLogger = LogManager.GetLogger("Moneygram");
        }

        /// <summary>
        /// False because the end of the job does not end this step; WhenMoneygramFinished calls
        /// ActivateNextView itself.
        /// </summary>
        protected override bool ActivateNextViewOnJobExecuted
        {
            get { return false; }
        }

        protected override void OnExecute()
        {
            View.Dispatcher.Invoke(new Action(() =>
                                                  {
                                                      // The handler is subscribed before StartMoneygram is
                                                      // called, so a finish event raised during or right
                                                      // after the start call is still handled.
                                                      DiLandApp.Core.LanleDor.MoneygramFinished +=
                                                          WhenMoneygramFinished;
                                                      // Clearing Topmost lets other windows come in front
                                                      // of the main window during the run; the handler
                                                      // sets it back.
                                                      Application.Current.MainWindow.Topmost = false;

                                                      
                                                     moneygramLogger.Info("Before StartMoneygram Call");
                                                     // The view state's Disability value is passed on to
                                                     // the run.
                                                     DiLandApp.Core.LanleDor.StartMoneygram(ViewNavigator.ViewState.Disability); 
                                                     moneygramLogger.Info("After StartMoneygram Call");

                                                  }));
        }

        private void WhenMoneygramFinished(object sender, MoneygramEventArgs e)
        {
            // Dispatcher.Invoke runs this body on the view's thread, whatever thread raises the
            // event.
            View.Dispatcher.Invoke(new Action(() =>
                                                  {
                                                      // Unsubscribing first means this subscription
                                                      // handles only one finish event.
                                                      DiLandApp.Core.LanleDor.MoneygramFinished -= WhenMoneygramFinished;
                                                      // A null argument, a null transaction list and an
                                                      // empty list all lead to the NULL log entry.
                                                      if (e != null && e.Transactions != null && e.Transactions.Count > 0)
                                                      {
                                                          moneygramLogger.Info("WhenMoneygramFinished",
                                                              LogParams.Add("Status", e.Status));

                                                          foreach (var transaction in e.Transactions)
                                                          {
                                                              moneygramLogger.Info("Transaction", LogParams.Add("Time", transaction.Time).And("Amount", transaction.Amount));
                                                          }
                                                      }
                                                      else
                                                      {
                                                          moneygramLogger.Info("WhenMoneygramFinished",LogParams.Add("MoneygramEventArgs", "NULL"));
                                                      } 
                                                      
                                                      Application.Current.MainWindow.Topmost = true;
                                                      View.Focus();

                                                      // Navigation resumes only here, after the window has
                                                      // been made topmost and focused again.
                                                      ViewNavigator.ActivateNextView();
                                                  }));
        }

    }
}
