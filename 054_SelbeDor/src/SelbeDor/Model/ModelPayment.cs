/*
 * Acts as the client side of a duplex WCF payment service. It forwards session commands (open,
 * close, suspend, resume, refund, cashback, status queries) through
 * ServicePaymentManagementContractClient, and the service's callbacks arrive back on this same
 * instance. The blocking calls pair a request with a wait on one of three AutoResetEvents, up to 4
 * seconds (60 for refunds); PaymentStatusChanged sets the matching event when that status arrives,
 * and each call goes on after its timeout whether or not the event came. Initialize must run
 * before the session calls, because it creates Service and registers the callback, and
 * CurrentSession carries the session id into every later request. Service money amounts arrive in
 * cents and are divided by 100; when IsFakeDevice is true, calls skip the service and return fixed
 * values.
 */
using System;
using System.Collections.Generic;
using ProxyServiceLogger;
using Toolkit;
using ServicePaymentManagement;
using System.ServiceModel;
using ServicePaymentManagement.Contract;
using ServicePaymentManagement.Contracts;
using EPaymentType = ServicePaymentManagement.Contract.EPaymentType;
using LanleDor;
using System.Threading;
using Toolbox;

namespace SelbeDor.Model
{
    /// <summary>
    /// Reentrant lets the service's callbacks reach this object while one of its own outgoing calls
    /// is in progress, and with UseSynchronizationContext false they run on pool threads, so
    /// PaymentStatusChanged can set the events that OpenSession, CloseSession and the others are
    /// blocked on.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class ModelPayment : IModelBase, IModelPayment, IServicePaymentManagementContractCallback
    {
        private ThreadHelpers m_threadHelpers;
        /// <summary>
        /// True when no session is open: it starts true, and is then set from the service code in
        /// OpenSession (closed unless SERVICE_OK) and in CloseSession (closed only on SERVICE_OK).
        /// </summary>
        private bool m_sessionClosed;
        private string m_sEndPointConnection;
        /// <summary>
        /// Set by PaymentStatusChanged on PAYMENT_STATUS_OK; CloseSession and Refund wait on it,
        /// and being auto-reset, one successful wait consumes one signal.
        /// </summary>
        private System.Threading.AutoResetEvent m_arPaymentStatusOK;
        /// <summary>
        /// Signalled on PAYMENT_STATUS_AWAITING; OpenSession and both resume methods wait on it for
        /// the session to become ready.
        /// </summary>
        private System.Threading.AutoResetEvent m_arPaymentStatusAWAITING;
        /// <summary>
        /// Signalled on PAYMENT_STATUS_SUSPENDED; SuspendSessionSync waits on it.
        /// </summary>
        private System.Threading.AutoResetEvent m_arPaymentStatusSUSPENDED;

        public ServicePaymentManagementContractClient Service { get; set; }
        /// <summary>
        /// Session id sent, cast to ulong, with every session-scoped request; in the default
        /// unchecked context a negative value wraps, e.g. -1 becomes ulong.MaxValue.
        /// </summary>
        public int CurrentSession { get; set; }
        /// <summary>
        /// When true, every device call returns a fixed result without contacting the service.
        /// </summary>
        private bool IsFakeDevice { get; set; }
        private bool MaintenanceMode { get; set; }

        // current amount inserted to provide informations over Wcf's event handler chain
        public double MoneyAlreadyInserted { get; set; }

        #region Events
        public event OnModelPaymentStatusChangedHandler OnModelPaymentStatusChangedEvent;
        public event OnModelPaymentOnMoneyInsertedHandler OnModelPaymentOnMoneyInsertedEvent;
        public event OnModelPaymentOnMoneyCashedBackHandler OnModelPaymentOnMoneyCashedBackEvent;
        #endregion

        #region Public
        public ModelPayment()
        {
            m_threadHelpers = new ThreadHelpers();
            m_sessionClosed = true;
            MaintenanceMode = false;

            m_arPaymentStatusOK = new AutoResetEvent(false);
            m_arPaymentStatusAWAITING = new AutoResetEvent(false);
            m_arPaymentStatusSUSPENDED = new AutoResetEvent(false);
        }

        /// <summary>
        /// Returns true once the client object is constructed; it neither opens nor tests the
        /// channel, which Ping does.
        /// </summary>
        public bool InitializeConnection( string sEndPointConnection )
        {
            try
            {
                // Try to get connection infos
                m_sEndPointConnection = sEndPointConnection;
                // The InstanceContext wraps this object, making it the target of the service's
                // callbacks on this duplex client.
                this.Service = new ServicePaymentManagementContractClient(new System.ServiceModel.InstanceContext(this));
                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false both when no client exists and when the call throws, so a dropped channel
        /// reads the same as a negative reply.
        /// </summary>
        public bool Ping()
        {
            try
            {
                if (this.Service != null)
                    return this.Service.Ping();
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the kiosk identity settings, then, for a real device, creates the client,
        /// registers the callback and loads the payment module; the result is PaymentLoad's answer,
        /// or false on any exception.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                //
                // Payment settings
                //
                Dictionary<EPaymentSettings, string> PaymentSettings = new Dictionary<EPaymentSettings, string>();
                PaymentSettings[EPaymentSettings.KIOSK_GUID] = ProjectInformations.Instance.GetMachineGuid();
                PaymentSettings[EPaymentSettings.KIOSK_NAME] = ProjectInformations.Instance.GetMachineName();
                PaymentSettings[EPaymentSettings.SHOP_ID] = ProjectInformations.Instance.GetOperatorId();
                PaymentSettings[EPaymentSettings.VERSION_ID] = ProjectInformations.Instance.GetApplicationRelease();

                if (IsFakeDevice == false)
                {
                    InitializeConnection("IServicePaymentEndPoint");
                    // Registration comes before PaymentLoad so status callbacks raised while
                    // loading reach this instance.
                    this.Service.PaymentRegisterCallBack();
                    return this.Service.PaymentLoad(PaymentSettings);
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unloads the payment module; any exception is swallowed so teardown completes.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                if (this.Service != null)
                    this.Service.PaymentUnload();
            }
            catch
            {
            }
        }

        /// <summary>
        /// CurrentSession is stored first, so it is updated even when the fake path or an exception
        /// follows.
        /// </summary>
        public bool OpenSession(int sessionId, double amount, bool maintenanceMode = false)
        {
            try
            {
                CurrentSession = sessionId;
                if (IsFakeDevice == true)
                    return true;

                // The callback is registered again before each session is opened.
                this.Service.PaymentRegisterCallBack();

                EServiceCode sc = this.Service.PaymentOpenSession((ulong)CurrentSession, amount, false, 65535ul);
                // m_sessionClosed stays true unless the service answers SERVICE_OK, and this flag
                // decides the return value below.
                m_sessionClosed = (sc != EServiceCode.SERVICE_OK);

                // Wait for the first event received
                if (m_arPaymentStatusAWAITING.WaitOne(4000))
                {
                    // If 4 seconds pass without AWAITING, the method goes on anyway; a signal left
                    // set by an earlier AWAITING also satisfies this wait at once.
                    m_arPaymentStatusAWAITING.Reset();
                }

                // Maintenance mode is entered only after the open request and the AWAITING wait,
                // and is remembered so CloseSession can leave it.
                this.MaintenanceMode = maintenanceMode;
                if (this.MaintenanceMode == true)
                    this.Service.PaymentActionMaintenance((ulong)sessionId, 65535ul, EPaymentActionMaintenance.ENTRYMAINTENANCEMODE, 0);

                return (m_sessionClosed == false);
            }
            catch
            {
                m_sessionClosed = false;
                return false;
            }
        }

        /// <summary>
        /// receiptBeenPrinted comes from the service; the fake path and the exception path report
        /// false.
        /// </summary>
        public bool CloseSession(out bool receiptBeenPrinted)
        {
            try
            {
                if (IsFakeDevice == true)
                {
                    receiptBeenPrinted = false;
                    return true;
                }
                // The id is captured before CurrentSession is replaced below, so the maintenance
                // exit still names the session just closed.
                ulong ID = (ulong)CurrentSession;
                EServiceCode sc = this.Service.PaymentCloseSession(out receiptBeenPrinted, (ulong)CurrentSession);
                m_sessionClosed = (sc == EServiceCode.SERVICE_OK);

                // Only a successful close replaces the session id and clears the locally
                // accumulated inserted money.
                if (m_sessionClosed == true)
                {
                    Guid g = new Guid();
                    CurrentSession = g.GetHashCode();
                    ResetMoneyAlreadyInserted();
                }

                // Wait for the first event received
                if (m_arPaymentStatusOK.WaitOne(4000))
                {
                    // Waits up to 4 s for the OK status that follows the close; a timeout is
                    // ignored.
                    m_arPaymentStatusOK.Reset();
                }

                // This check does not depend on m_sessionClosed, so maintenance mode is left even
                // when the close failed.
                if (this.MaintenanceMode == true)
                {
                    this.MaintenanceMode = false;
                    this.Service.PaymentActionMaintenance(ID, 0ul, EPaymentActionMaintenance.EXITMAINTENANCEMODE, 0);
                }

                return m_sessionClosed;
            }
            catch
            {
                receiptBeenPrinted = false;
                return false;
            }
        }

        /// <summary>
        /// Sends the suspend and waits up to 4 s for SUSPENDED; it returns true whenever the
        /// request did not throw, whether or not the notification arrived, and refund is passed
        /// straight to the service.
        /// </summary>
        public bool SuspendSessionSync(bool refund = false)
        {
            try
            {
                if (IsFakeDevice == true)
                    return true;

                this.Service.PaymentSuspend((ulong)CurrentSession, refund);

                // Wait for the first event received
                if (m_arPaymentStatusSUSPENDED.WaitOne(4000))
                {
                    m_arPaymentStatusSUSPENDED.Reset();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Resumes the current session with a new amount and waits up to 4 s for AWAITING; the
        /// result is whether the service answered SERVICE_OK.
        /// </summary>
        public bool ResumeSession(double amount)
        {
            try
            {
                if (IsFakeDevice == true)
                    return true;

                EServiceCode sc = this.Service.PaymentResume((ulong)CurrentSession, amount, false, 65535ul);

                if (m_arPaymentStatusAWAITING.WaitOne(4000))
                    m_arPaymentStatusAWAITING.Reset();
                return (sc == EServiceCode.SERVICE_OK);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same as ResumeSession except for the last argument, 65531 instead of 65535.
        /// </summary>
        public bool ResumeSessionWithoutCreditCard(double amount)
        {
            try
            {
                if (IsFakeDevice == true)
                    return true;

                EServiceCode sc = this.Service.PaymentResume((ulong)CurrentSession, amount, false, 65531ul);

                if (m_arPaymentStatusAWAITING.WaitOne(4000))
                    m_arPaymentStatusAWAITING.Reset();
                return (sc == EServiceCode.SERVICE_OK);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the service for the live status rather than using m_sessionClosed; a fake device
        /// reports suspended, and when GetStatus catches an exception it yields KO, so this returns
        /// false.
        /// </summary>
        public bool IsPaymentSuspended()
        {
            if (IsFakeDevice == true)
                return true;

            double insertedAmount;
            EPaymentStatus status = GetStatus(out insertedAmount);
            return status == EPaymentStatus.PAYMENT_STATUS_SUSPENDED;
        }

        /// <summary>
        /// True only means the request was sent without an exception; the amount actually paid out
        /// is reported later through PaymentOnMoneyCashedBack.
        /// </summary>
        public bool Cashback(double amount)
        {
            try
            {
                if (IsFakeDevice == true)
                    return true;

                // Invoke and forget
                this.Service.PaymentCashback((ulong)CurrentSession, amount);
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Returns true whenever the request did not throw, even if no OK arrives within 60 s.
        /// </summary>
        public bool Refund(double amount)
        {
            try
            {
                if (IsFakeDevice == true)
                    return true;

                // Clearing any earlier OK signal first makes the 60-second wait below end only on
                // an OK raised after this refund request.
                m_arPaymentStatusOK.Reset();
                this.Service.PaymentRefund((ulong)CurrentSession, amount);
                if (m_arPaymentStatusOK.WaitOne(60000))
                    m_arPaymentStatusOK.Reset(); 

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The service reply code is not checked, and the raw status number is cast to
        /// EPaymentStatus; insertedAmount stays in cents, and an exception gives KO with 0.
        /// </summary>
        public EPaymentStatus GetStatus(out double insertedAmount)
        {
            try
            {
                if (IsFakeDevice == true)
                {
                    insertedAmount = 0.0;
                    return EPaymentStatus.PAYMENT_STATUS_OK;
                }
                long Status;
                EServiceCode sc = this.Service.PaymentCheckStatus(out Status, out insertedAmount, (ulong)CurrentSession);
                return (EPaymentStatus)Status;
            }
            catch
            {
                insertedAmount = 0.0;
                return EPaymentStatus.PAYMENT_STATUS_KO;
            }

        }


        /// <summary>
        /// Decodes the service's bit mask of payment types for the current session: 1 COINS, 2
        /// NOTES, 4 CB, 8 SMS, 16 PREPAID, 32 PINCODE, and CASH whenever bit 1 or 2 is set, since
        /// it tests mask 3; e.g. 5 yields COINS, CASH, CB. Returns null when the service declines
        /// or throws, which Payment.Initialize treats as no device.
        /// </summary>
        public List<EPaymentType> GetPaymentTypes()
        {
            try
            {
                long PaymentType;
                if (IsFakeDevice == true)
                {
                    List<EPaymentType> Ttypes = new List<EPaymentType>();
                    Ttypes.Add(EPaymentType.COINS);
                    Ttypes.Add(EPaymentType.NOTES);
                    Ttypes.Add(EPaymentType.CASH);
                    Ttypes.Add(EPaymentType.CB);
                    return Ttypes;
                }
                if (this.Service.PaymentGetPaymentType(out PaymentType, (ulong)CurrentSession))
                {
                    List<EPaymentType> types = new List<EPaymentType>();
                    if ((PaymentType & 1) != 0)
                        types.Add(EPaymentType.COINS);
                    if ((PaymentType & 2) != 0)
                        types.Add(EPaymentType.NOTES);
                    if ((PaymentType & 3) != 0)
                        types.Add(EPaymentType.CASH);
                    if ((PaymentType & 4) != 0)
                        types.Add(EPaymentType.CB);
                    if ((PaymentType & 8) != 0)
                        types.Add(EPaymentType.SMS);
                    if ((PaymentType & 16) != 0)
                        types.Add(EPaymentType.PREPAID);
                    if ((PaymentType & 32) != 0)
                        types.Add(EPaymentType.PINCODE);
                    return types;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes the same bit layout as GetPaymentTypes, but from the configured types, which the
        /// service returns without a session id.
        /// </summary>
        public List<EPaymentType> GetConfiguredPaymentType()
        {
            try
            {
                long PaymentType;
                if (IsFakeDevice == true)
                {
                    List<EPaymentType> Ttypes = new List<EPaymentType>();
                    Ttypes.Add(EPaymentType.COINS);
                    Ttypes.Add(EPaymentType.NOTES);
                    Ttypes.Add(EPaymentType.CASH);
                    Ttypes.Add(EPaymentType.CB);
                    return Ttypes;
                }
                if (this.Service.PaymentGetConfiguredPaymentType(out PaymentType))
                {
                    List<EPaymentType> types = new List<EPaymentType>();
                    if ((PaymentType & 1) != 0)
                        types.Add(EPaymentType.COINS);
                    if ((PaymentType & 2) != 0)
                        types.Add(EPaymentType.NOTES);
                    if ((PaymentType & 3) != 0)
                        types.Add(EPaymentType.CASH);
                    if ((PaymentType & 4) != 0)
                        types.Add(EPaymentType.CB);
                    if ((PaymentType & 8) != 0)
                        types.Add(EPaymentType.SMS);
                    if ((PaymentType & 16) != 0)
                        types.Add(EPaymentType.PREPAID);
                    if ((PaymentType & 32) != 0)
                        types.Add(EPaymentType.PINCODE);
                    return types;
                }
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A fake device reports a fixed 0 to 3000 range; on exception both bounds are 0 and the
        /// result is false.
        /// </summary>
        public bool GetSupportedAmount(out double minAmount, out double maxAmount)
        {
            try
            {
                if (IsFakeDevice == true)
                {
                    minAmount = 0.0;
                    maxAmount = 3000.0;
                    return true;
                }
                return this.Service.PaymentGetSupportedAmounts(out minAmount, out maxAmount, (ulong)CurrentSession, false, 65535ul);
            }
            catch
            {
                minAmount = 0.0;
                maxAmount = 0.0;
                return false;
            }
        }

        /// <summary>
        /// IsCashbackAvailable uses only this boolean result and discards the bounds.
        /// </summary>
        public bool GetCashbackSupportedAmount(out double minAmount, out double maxAmount)
        {
            try
            {
                if (IsFakeDevice == true)
                {
                    minAmount = 0.0;
                    maxAmount = 3000.0;
                    return true;
                }

                return this.Service.PaymentGetCashbackSupportedAmounts(out minAmount, out maxAmount, (ulong)CurrentSession);
            }
            catch
            {
                minAmount = 0.0;
                maxAmount = 0.0;
                return false;
            }
        }

        public bool IsCashbackAvailable()
        {
            if (IsFakeDevice == true)
            {
                return true;
            }

            double minAmount, maxAmount;
            return GetCashbackSupportedAmount(out minAmount, out maxAmount);
        }

        /// <summary>
        /// Reads the inserted total from the service, not from MoneyAlreadyInserted; e.g. 1234
        /// cents becomes 12.34, and a failing GetStatus yields 0.
        /// </summary>
        public double GetMoneyAlreadyInserted()
        {
            if (IsFakeDevice == true)
            {
                return 0.0;
            }

            double insertedAmount = 0.0;
            GetStatus(out insertedAmount);

            // insertedAmount variable is in cts
            insertedAmount /= 100.0;

            // Allowed only 2 digits
            insertedAmount = Math.Round(insertedAmount, 2);

            return insertedAmount;
        }

        public void ResetMoneyAlreadyInserted()
        {
            // Only the local property is cleared; the service is not contacted, so
            // GetMoneyAlreadyInserted's result does not change here.
            MoneyAlreadyInserted = 0.0;
        }

        // IServicePaymentManagementContractCallback interface
        public void PaymentStatusChanged(EPaymentStatus newStatus)
        {
            // Signal the waiting status events
            if (newStatus == EPaymentStatus.PAYMENT_STATUS_OK)
            {
                // Runs on a callback thread and wakes whichever blocked call waits for this
                // status.
                if (m_arPaymentStatusOK != null)
                    m_arPaymentStatusOK.Set();
            }

            if (newStatus == EPaymentStatus.PAYMENT_STATUS_AWAITING)
            {
                if (m_arPaymentStatusAWAITING != null)
                    m_arPaymentStatusAWAITING.Set();
            }

            if (newStatus == EPaymentStatus.PAYMENT_STATUS_SUSPENDED)
            {
                if (m_arPaymentStatusSUSPENDED != null)
                    m_arPaymentStatusSUSPENDED.Set();
            }

            // Subscribers see only OK and KO, mapped to EModelPaymentStatus.OK and NOK; AWAITING
            // and SUSPENDED only wake the internal waits, and other statuses are dropped.
            if (OnModelPaymentStatusChangedEvent != null)
            {
                if (newStatus == EPaymentStatus.PAYMENT_STATUS_OK)
                    OnModelPaymentStatusChangedEvent(EModelPaymentStatus.OK);

                else if (newStatus == EPaymentStatus.PAYMENT_STATUS_KO)
                    OnModelPaymentStatusChangedEvent(EModelPaymentStatus.NOK);
            }
        }

        /// <summary>
        /// Amount arrives in cents, so 250 becomes 2.50; that value is added to
        /// MoneyAlreadyInserted and passed on with the device type mapped from its name, and the
        /// session id is narrowed to int for the event.
        /// </summary>
        public void PaymentOnMoneyInserted(ulong Session, string deviceType, ulong Amount)
        {
            double insertedAmount = Amount / 100.0;

            // Allowed only 2 digits
            insertedAmount = Math.Round(insertedAmount, 2);

            MoneyAlreadyInserted += insertedAmount;

            if (OnModelPaymentOnMoneyInsertedEvent != null)
                OnModelPaymentOnMoneyInsertedEvent((int)Session, GetPaymentDeviceFromString(deviceType), insertedAmount);
        }

        public void PaymentOnMoneyCashedBack(ulong Session, string deviceType, ulong amount)
        {
            // Converted from cents like inserts but without rounding, and MoneyAlreadyInserted is
            // left unchanged.
            double insertedAmount = amount / 100.0;

            if (OnModelPaymentOnMoneyCashedBackEvent != null)
                OnModelPaymentOnMoneyCashedBackEvent((int)Session, GetPaymentDeviceFromString(deviceType), insertedAmount);
        }

        public void PaymentOnMoneyRefunded(ulong Session, string deviceType, ulong Amount)
        {
        }

        /// <summary>
        /// Reflects the last open or close result, not a live query.
        /// </summary>
        public bool IsSessionClosed() { return m_sessionClosed; }

        /// <summary>
        /// Does nothing on a fake device.
        /// </summary>
        public void PaymentSetLanguage(string language)
        {
            if(IsFakeDevice == false)
                this.Service.PaymentSetLanguage(language);
        }
        #endregion

        #region Private
        /// <summary>
        /// Matches the service's device names exactly and case-sensitively; any other string,
        /// including null, maps to None.
        /// </summary>
        private EPaymentDeviceType GetPaymentDeviceFromString(string deviceType)
        {
            if (deviceType == "CoinValidator")
                return EPaymentDeviceType.CoinAcceptor;
            else if (deviceType == "NoteValidator")
                return EPaymentDeviceType.Note;
            else if (deviceType == "CB")
                return EPaymentDeviceType.CB;
            else if (deviceType == "Sms")
                return EPaymentDeviceType.Sms;
            else if (deviceType == "PrepaidCard")
                return EPaymentDeviceType.PrepaidCard;
            else if (deviceType == "PinCode")
                return EPaymentDeviceType.PinCode;


            // Return none if not found
            return EPaymentDeviceType.None;
        }

        #endregion
    }
}
