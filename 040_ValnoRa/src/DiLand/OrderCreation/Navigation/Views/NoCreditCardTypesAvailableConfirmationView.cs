/*
 * Handles an order when no credit card type can be offered. As soon as the view loads, it numbers
 * the order, ensures its barcode, and closes it as completed and not paid by card. It then starts
 * the task that resets and restarts the kiosk order flow. The view takes no input.
 */
using System.Windows;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
  public class NoCreditCardTypesAvailableConfirmationView : OrderViewBase
  {
    static NoCreditCardTypesAvailableConfirmationView()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(NoCreditCardTypesAvailableConfirmationView), new FrameworkPropertyMetadata(typeof(NoCreditCardTypesAvailableConfirmationView)));
    }

    public NoCreditCardTypesAvailableConfirmationView()
    {
    }

    #region Overrides

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }

    protected override void OnLoaded()
    {
      base.OnLoaded();

      // Without a navigator there is no view state to act on, so loading stops here.
      if (ViewNavigator == null)
        return;

      ViewState.Order.GenerateOrderNumberAndInfo();
      ViewState.Order.EnsureBarcode();

      // This first commit saves the number and barcode before GoNext changes the status and
      // commits again.
      ViewState.UnitOfWork.CommitChanges();

      PayLater();
    }

    protected override void OnUnloaded()
    {
      base.OnUnloaded();
    }

    protected override void RegisterCommands(CommandRegistry r)
    {
      base.RegisterCommands(r);
    }
    #endregion

    #region Private Methods
    
    /// <summary>
    /// Method to go to the next view
    /// </summary>
    private void GoNext()
    {
      // Invalidate the PaidByCreditCard because if we pay later the order is, by definition, NOT paid by credit card
      ViewState.PaidByCreditCard = false;
      // Both the view state and the stored order are marked as not paid by card, so the two agree.
      ViewState.Order.Status = OrderStatus.Completed;
      ViewState.Order.PaidByCreditCard = false;
      ViewState.ProcessOrderAtEnd = false;

      ViewState.UnitOfWork.CommitChanges();

      // The task is given the localized process-confirmation description key.
      ViewNavigator.StartTask(new Navigation.ViewTasks.ResetAndRestartKioskOrderViewTask("S_Views_ProcessConfirmation_Description"), false, true);
    }

    /// <summary>
    /// Method to pay later
    /// </summary>
    private void PayLater()
    {
      GoNext();
    }
    #endregion
  }
}
