/*
 * Provides a manual test panel for the LanleDor payment device, which it reaches through
 * DiLandApp.Core. Five named commands are registered on a CommandRegistry bound to this control.
 * The buttons that work each call one device operation, and any exception is shown in a dialog
 * instead of being propagated. The constructor subscribes to the device's MoneyInserted and
 * PaymentFinished events, whose handlers append lines to PaymentsListBox. Unloading removes both
 * handlers and closes the payment session, so the device keeps no handler pointing at a view that
 * is gone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    /// <summary>
    /// Interaction logic for TestKisPaymentProcessView.xaml
    /// </summary>
    public partial class TestKisPaymentProcessView : UserControl
    {
        private readonly CommandRegistry registry;
        public TestKisPaymentProcessView()
        {
            InitializeComponent();
            Unloaded += WhenUnloaded;
            registry = new CommandRegistry(this);
            // Each string name is the key under which the following handler is registered.
            registry.Register("GetPaymentTypes", GetPaymentTypes);
            registry.Register("OpenSession", OpenSession);
            registry.Register("SuspendSession", SuspendSession);
            registry.Register("ResumeSession", ResumeSession);
            registry.Register("CloseSession", CloseSession);

            LanleDor.ILanleDor kis = DiLandApp.Core.LanleDor;
            kis.MoneyInserted += WhenMoneyInserted;
            kis.PaymentFinished += WhenPaymentFinished;
        }

        private void CloseSession()
        {
            try
            {
                // The session is closed with an amount of 0M.
                DiLandApp.Core.LanleDor.ClosePaymentSession(0M);
            }
            catch (Exception ex)
            {
                DialogUtils.ShowException(this, ex);
            }
        }

        private void GetPaymentTypes()
        {
            try
            {
                // Each call replaces the list with whatever the device returns now.
                PaymentTypesListBox.ItemsSource = DiLandApp.Core.LanleDor.GetPaymentTypes();
            }
            catch (Exception ex)
            {
                DialogUtils.ShowException(this, ex);
            }
        }

        private void OpenSession()
        {
            try
            {
                var input = new InputControl("0", false);
                // Parsing happens only inside the callback passed to OpenDialog. The surrounding
                // try/catch therefore covers double.Parse and OpenPaymentSession only if
                // OpenDialog runs that callback before returning. The input starts with the text
                // "0".
                ViewUtils.OpenDialog(this, "Amount", string.Empty, input, () =>
                    {
                        double amount = double.Parse(input.TypedText);
                        DiLandApp.Core.LanleDor.OpenPaymentSession(amount, true);
                        // {0:C} formats the amount as currency using the current culture.
                        PaymentsListBox.Items.Add(string.Format("OpenSession: {0:C}", amount));
                    });
            }
            catch (Exception ex)
            {
                DialogUtils.ShowException(this, ex);
            }
        }

        private void ResumeSession()
        {

        }

        private void SuspendSession()
        {
            try
            {
                DiLandApp.Core.LanleDor.SuspendPaymentSession();
            }
            catch (Exception ex)
            {
                DialogUtils.ShowException(this, ex);
            }
        }

        private void WhenMoneyInserted(object sender, LanleDor.KisMoneyInsertedEventArgs e)
        {
            // Device events may be raised off the UI thread, so the list update is marshalled to
            // the UI thread. Invoke is synchronous, which means the raiser waits until the item
            // has been added.
            Dispatcher.Invoke(new Action(() => PaymentsListBox.Items.Add(string.Format("{0:C} ({1})", e.Amount, e.Device))));
        }

        private void WhenPaymentFinished(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() => PaymentsListBox.Items.Add("PaymentFinished")));
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            LanleDor.ILanleDor kis = DiLandApp.Core.LanleDor;
            kis.MoneyInserted -= WhenMoneyInserted;
            kis.PaymentFinished -= WhenPaymentFinished;
            // The session is closed with 0M, the same as the CloseSession command.
            kis.ClosePaymentSession(0M);
        }
    }
}
