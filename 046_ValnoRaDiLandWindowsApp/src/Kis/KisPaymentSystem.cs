/*
 * Adapts an ILanleDor instance to the PaymentSystem base: open, close and suspend are passed
 * straight to it, and its money and completion events are fed back into the base. Each inserted
 * amount is added to Paid under the base's SyncObject lock, then reported with a device label
 * mapped from the device name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.WindowsApp.Licensing;
using LanleDor;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.WindowsApp.Kis
{
    public class KisPaymentSystem : PaymentSystem
    {
        private ILanleDor lanleDor;

        public KisPaymentSystem(ILanleDor lanleDor)
        {
            this.lanleDor = lanleDor;

            this.lanleDor.MoneyInserted += WhenMoneyInserted;
            this.lanleDor.PaymentFinished += WhenPaymentFinished;
        }

        protected override void DoOpen(decimal requiredAmount)
        {
            // The required amount is converted from decimal to double for this call.
            lanleDor.OpenPaymentSession((double)requiredAmount, false);
        }

        protected override void DoClose(decimal amountToRefund)
        {
            lanleDor.ClosePaymentSession(amountToRefund);
        }

        protected override void DoSuspend()
        {
            lanleDor.SuspendPaymentSession();
        }

        private void WhenMoneyInserted(object sender, KisMoneyInsertedEventArgs e)
        {
            // Device names not in the table pass through unchanged: "CB" becomes "CreditCard",
            // while a name such as "Token" stays "Token".
            Dictionary<string, string> dict = new Dictionary<string, string>()
            {
                { "CoinAcceptor", "Coin" },
                { "Note", "Bill" },
                { "CB", "CreditCard" },
            };

            string device;
            if (!dict.TryGetValue(e.Device.ToString(), out device))
            {
                device = e.Device.ToString();
            }

            Logger.Info("WhenMoneyInserted", LogParams.Add("Inserted amount", e.Amount).And("Device", device));
            // The lock keeps the read-add-write of Paid atomic against other code that locks
            // SyncObject; OnMoneyInserted is called after release, so its handlers do not run
            // under the lock.
            lock (SyncObject)
            {
                Paid += e.Amount;
                Logger.Info("Paid", LogParams.Add("Value", Paid));
            }
            OnMoneyInserted(e.Amount, device);
        }

        /// <summary>
        /// Signals completion to the base without changing Paid.
        /// </summary>
        private void WhenPaymentFinished(object sender, EventArgs e)
        {
            Logger.Info("WhenPaymentFinished");
            OnPaymentCompleted();
        }
    }
}
