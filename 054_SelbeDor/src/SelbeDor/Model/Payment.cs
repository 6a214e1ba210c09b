/*
 * Runs one order's payment on top of an IModelPayment. Initialize closes any session left
 * suspended, opens a new one and sets AmountToPay to the order amount minus money the service
 * already reports inserted. Each insert notification lowers AmountToPay; the first time it falls
 * below 0.01, a background task suspends the session and then either requests a cashback of the
 * excess, with a 20-second timer as fallback, or finishes at once. PaymentFinishedEvent reports
 * true when a cashback completes and false when none was available or the timer expired. Suspend
 * and Close detach from the payment events, and Close also refunds and closes the session.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanleDor;
using ProxyServiceLogger;

namespace SelbeDor.Model
{
    public class Payment
    {
        private IModelPayment PaymentObject { get; set; }
        public double AmountToPay { get; set;  }
        /// <summary>
        /// Snapshot of cashback availability, refreshed by Initialize and Suspend and read while a
        /// session is open.
        /// </summary>
        private bool CashbackAvailable { get; set; }
        /// <summary>
        /// Set once any insert in the session came from the card device; Close uses it to choose
        /// the refund amount.
        /// </summary>
        private bool CreditCardUsed { get; set; }
        public double OrderAmount { get; set; }

        /// <summary>
        /// One-shot timer armed when a cashback is requested; whichever runs first, the cashback
        /// callback or the timer, disposes it.
        /// </summary>
        private System.Threading.Timer m_cashbackFailedTimer;
        /// <summary>
        /// 0 until the amount due is reached, then 1; exchanged atomically so only one insert event
        /// starts the cashback task per Initialize.
        /// </summary>
        private int m_amountReachedHandled;

        #region Events
        public event OnModelPaymentOnMoneyInsertedHandler OnModelPaymentOnMoneyInsertedEvent;
        public event PaymentFinishedHandler PaymentFinishedEvent;
        public event OnModelPaymentOnMoneyCashedBackHandler PaymentCashBackEvent;
        public event OnModelPaymentStatusChangedHandler PaymentStatusChangedEvent;
        #endregion

        #region Public
        public Payment(IModelPayment paymentService)
        {
            PaymentObject = paymentService;
            CreditCardUsed = false;
        }

        public bool Initialize(double orderAmount, bool maintenanceMode = false)
        {
            ModelLogger.Instance.Write("PaymentModel", "Initialize", ELogCriticity.Message);

            OrderAmount = orderAmount;

            // Check that the payment is suspended to close the session
            if (PaymentObject.IsPaymentSuspended())
            {
                ModelLogger.Instance.Write("PaymentModel", "Initialize - Payment suspended then close previous session", ELogCriticity.Message);
                bool receiptPrinted;
                PaymentObject.CloseSession(out receiptPrinted);
            }

            // Get cashback availability
            CashbackAvailable = IsCashBackAvailable();
            // Cleared for each order, together with the reached flag below.
            CreditCardUsed = false;
            m_amountReachedHandled = 0;
            ModelLogger.Instance.Write("PaymentModel", string.Format("Initialize - Amount {0}, CashbackAvailable = {1}", OrderAmount.ToString("0.00"), CashbackAvailable), ELogCriticity.Message);

            // Open session and check amounts
            ModelLogger.Instance.Write("PaymentModel", "Initialize - Open session", ELogCriticity.Message);
            // The session id is the hash of a fresh Guid, so ids are not sequential and may be
            // negative.
            Guid id = Guid.NewGuid();
            int sessionId = id.GetHashCode();
            PaymentObject.OpenSession(sessionId, orderAmount, maintenanceMode);
            ModelLogger.Instance.Write("PaymentModel", "Initialize - Open session done", ELogCriticity.Message);
            // A null list, from a service refusal or failure, ends initialization with the new
            // session closed.
            List<ServicePaymentManagement.Contract.EPaymentType> types = PaymentObject.GetPaymentTypes();
            if (types == null)
            {
                ModelLogger.Instance.Write("PaymentModel", "Initialize - No device available", ELogCriticity.Message);
                bool receiptPrinted;
                PaymentObject.CloseSession(out receiptPrinted);
                return false;
            }
            ModelLogger.Instance.Write("PaymentModel", "Initialize - GetPaymentTypes done", ELogCriticity.Message);

            // Removing before adding keeps exactly one subscription of each handler when
            // Initialize runs again; removing an absent handler does nothing.
            PaymentObject.OnModelPaymentOnMoneyInsertedEvent -= OnModelPaymentOnMoneyInserted;
            PaymentObject.OnModelPaymentOnMoneyCashedBackEvent -= OnModelPaymentOnMoneyCashedBack;
            PaymentObject.OnModelPaymentStatusChangedEvent -= OnModelPaymentStatusChangedEvent;

            PaymentObject.OnModelPaymentOnMoneyInsertedEvent += OnModelPaymentOnMoneyInserted;
            PaymentObject.OnModelPaymentOnMoneyCashedBackEvent += OnModelPaymentOnMoneyCashedBack;
            PaymentObject.OnModelPaymentStatusChangedEvent += OnModelPaymentStatusChangedEvent;

            // Computed after the session is open, so inserts kept by a resumed session reduce the
            // amount due.
            AmountToPay = GetAmountToPay(orderAmount);
            
            return true;
        }

        /// <summary>
        /// While a session is open and not suspended the cached value is returned; otherwise the
        /// device is queried live.
        /// </summary>
        public bool IsCashBackAvailable()
        {
            // check based on supported amounts of the cashback device
            if(PaymentObject.IsSessionClosed() || PaymentObject.IsPaymentSuspended())
                return PaymentObject.IsCashbackAvailable();
            else
                return CashbackAvailable;
        }

        public bool IsPaymentSuspended()
        {
            return PaymentObject.IsPaymentSuspended();
        }

        public void Suspend()
        {
            ModelLogger.Instance.Write("PaymentModel", "Suspend", ELogCriticity.Message);
            PaymentObject.OnModelPaymentOnMoneyInsertedEvent -= OnModelPaymentOnMoneyInserted;
            PaymentObject.OnModelPaymentOnMoneyCashedBackEvent -= OnModelPaymentOnMoneyCashedBack;
            PaymentObject.OnModelPaymentStatusChangedEvent -= OnModelPaymentStatusChangedEvent;
            // Once fully paid, the locally accumulated total is cleared before suspending.
            if (AmountToPay < 0.01f)
                PaymentObject.ResetMoneyAlreadyInserted();
            if(PaymentObject.IsPaymentSuspended() == false)
                PaymentObject.SuspendSessionSync(false);
            // Refreshed after the suspend, so IsCashBackAvailable takes the live query if the
            // service now reports suspended.
            CashbackAvailable = IsCashBackAvailable();
        }

        /// <summary>
        /// Refund blocks for up to 60 s waiting for OK before the close is sent; a card refund
        /// under 0.01 is sent as 0.
        /// </summary>
        public void Close(double amountToRefund)
        {
            ModelLogger.Instance.Write("PaymentModel", "Close - Amount to refund = " + amountToRefund.ToString("0.00"), ELogCriticity.Message);
            PaymentObject.OnModelPaymentOnMoneyInsertedEvent -= OnModelPaymentOnMoneyInserted;
            PaymentObject.OnModelPaymentOnMoneyCashedBackEvent -= OnModelPaymentOnMoneyCashedBack;
            PaymentObject.OnModelPaymentStatusChangedEvent -= OnModelPaymentStatusChangedEvent;
            
            // Direct refund if a credit card is used
            if (CreditCardUsed == true)
            {
                // Refund amounts and close session
                if (amountToRefund < 0.01f)
                    PaymentObject.Refund(0.0);
                else
                    PaymentObject.Refund(amountToRefund);
            }
            else
            {
                // Without a card payment the refund request carries 0.
                PaymentObject.Refund(0.0);
            }
            CreditCardUsed = false;

            bool receiptPrinted;
            PaymentObject.CloseSession(out receiptPrinted);
        }

        public void PaymentSetLanguage(string language)
        {
            PaymentObject.PaymentSetLanguage(language);
        }
        #endregion

        #region Private

        /// <summary>
        /// E.g. order 10.00 with 350 cents reported by the service gives 6.50; the result is
        /// negative when more was inserted than ordered.
        /// </summary>
        private double GetAmountToPay(double orderAmount)
        {
            ModelLogger.Instance.Write("PaymentModel", "GetAmountToPay - orderAmount = " + orderAmount.ToString("0.00"), ELogCriticity.Message);
            double insertedAmount = PaymentObject.GetMoneyAlreadyInserted();
            ModelLogger.Instance.Write("PaymentModel", "GetAmountToPay - Amount = " + (orderAmount - insertedAmount).ToString("0.00"), ELogCriticity.Message);
            return (orderAmount - insertedAmount);
        }

        /// <summary>
        /// Runs on the task started by OnModelPaymentOnMoneyInserted, after the suspend, and acts
        /// only once AmountToPay is below 0.01.
        /// </summary>
        private void ManageCashBackOrNot()
        {
            // proceed cashback
            if (AmountToPay < 0.01f)
            {
                // check an operator is not trying to get extra money
                if (CashbackAvailable == true)
                {
                    // The excess is the inserted total minus the order, e.g. order 5.00 with 8.00
                    // inserted gives 3.00; Abs keeps it positive.
                    double cashBackAmount = Math.Abs(OrderAmount - PaymentObject.GetMoneyAlreadyInserted());
                    ModelLogger.Instance.Write("PaymentModel", "ManageCashBackOrNot - Amount to cashback = " + cashBackAmount.ToString("0.00"), ELogCriticity.Message);
                    // Armed before the cashback request so a fast cashback callback finds it and
                    // disposes it; period -1 makes it fire only once, after 20 s.
                    m_cashbackFailedTimer = new System.Threading.Timer(OnCashedBackFailedTimer, null, 20000, -1);
                    PaymentObject.Cashback(cashBackAmount);
                }
                else
                {
                    ModelLogger.Instance.Write("PaymentModel", "ManageCashBackOrNot - No cashback available", ELogCriticity.Message);
                    // Correct behavior when the session is resumed and all amounts are given to cashback
                    if (AmountToPay < 0.01f)
                        PaymentObject.ResetMoneyAlreadyInserted();

                    // Without cashback, the session is suspended if needed and the payment is
                    // reported finished with false.
                    if (PaymentObject.IsPaymentSuspended() == false)
                        PaymentObject.SuspendSessionSync(false);
                    if (PaymentFinishedEvent != null)
                        PaymentFinishedEvent(false);
                }
            }
        }

        /// <summary>
        /// Fires when no cashback callback came within 20 s, and ends the payment as on the
        /// no-cashback path, reporting false.
        /// </summary>
        private void OnCashedBackFailedTimer(object state)
        {
            ModelLogger.Instance.Write("PaymentModel", "OnCashedBackFailedTimer", ELogCriticity.Message);

            if (m_cashbackFailedTimer != null)
            {
                m_cashbackFailedTimer.Dispose();
                m_cashbackFailedTimer = null;
            }

            // Correct behavior when the session is resumed and all amounts are given to cashback
            if (AmountToPay < 0.01f)
                PaymentObject.ResetMoneyAlreadyInserted();

            if (PaymentObject.IsPaymentSuspended() == false)
                PaymentObject.SuspendSessionSync(false);
            if (PaymentFinishedEvent != null)
                PaymentFinishedEvent(false);
        }

        /// <summary>
        /// Relays the device status (OK or NOK) to this class's own subscribers.
        /// </summary>
        private void OnModelPaymentStatusChangedEvent(EModelPaymentStatus newStatus)
        {
            ModelLogger.Instance.Write("PaymentModel", "OnModelPaymentStatusChangedEvent", ELogCriticity.Message);
            if (PaymentStatusChangedEvent != null)
                PaymentStatusChangedEvent(newStatus);
        }

        private void OnModelPaymentOnMoneyInserted(int session, EPaymentDeviceType deviceType, double amount)
        {
            ModelLogger.Instance.Write("PaymentModel", string.Format("OnModelPaymentOnMoneyInserted - Amount {0}, Device = {1}", amount.ToString("0.00"), deviceType), ELogCriticity.Message);
            // AmountToPay is reduced by the per-event amount. CreditCardUsed stays set once any
            // insert of the session came from the card device.
            AmountToPay -= amount;
            CreditCardUsed = CreditCardUsed || (deviceType == EPaymentDeviceType.CB);

            if (OnModelPaymentOnMoneyInsertedEvent != null)
                OnModelPaymentOnMoneyInsertedEvent(session, deviceType, amount);

            // 0.01f is a float literal widened to double, and the threshold absorbs rounding
            // leftovers; e.g. order 5.00 paid with 2.00 then 3.00 leaves 0 and triggers.
            if (AmountToPay < 0.01f && System.Threading.Interlocked.Exchange(ref m_amountReachedHandled, 1) == 0)
            {
                // Stop accepting money and proceed cashback
                ModelLogger.Instance.Write("PaymentModel", string.Format("OnModelPaymentOnMoneyInserted - Amount to pay reached"), ELogCriticity.Message);
                // The suspend waits up to 4 s for its notification, so it runs on a task and this
                // callback can return first.
                Task.Factory.StartNew(() =>
                    {
                        if (PaymentObject.IsPaymentSuspended() == false)
                            PaymentObject.SuspendSessionSync(false);
                        ManageCashBackOrNot();
                    });
            }
            else
            {
                ModelLogger.Instance.Write("PaymentModel", string.Format("OnModelPaymentOnMoneyInserted - Amount to pay {0}", AmountToPay.ToString("0.00")), ELogCriticity.Message);
                // waiting for next insert or timeout
            }
        }

        /// <summary>
        /// Disposing the timer keeps it from later reporting a failed cashback; subscribers then
        /// see the cashback amount, followed by a finished event with true.
        /// </summary>
        private void OnModelPaymentOnMoneyCashedBack(int session, EPaymentDeviceType deviceType, double amount)
        {
            ModelLogger.Instance.Write("PaymentModel", "OnModelPaymentOnMoneyCashedBack", ELogCriticity.Message);

            if (m_cashbackFailedTimer != null)
            {
                m_cashbackFailedTimer.Dispose();
                m_cashbackFailedTimer = null;
            }
            if (PaymentCashBackEvent != null)
                PaymentCashBackEvent(session, deviceType, amount);

            if (PaymentFinishedEvent != null)
                PaymentFinishedEvent(true);
        }
        #endregion
    }

}
