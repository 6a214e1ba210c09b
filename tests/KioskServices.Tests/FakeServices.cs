using System;
using System.Collections.Generic;
using System.ServiceModel;
using ServicePaymentManagement.Contract;
using ServicePaymentManagement.Contracts;
using ServicePrinterSpooler.Contracts;

namespace KioskServices.Tests
{
	// The operations of the kiosk's payment service that a payment session calls, on the wire as the client declares them.
	[ServiceContract(Name = "IServicePaymentManagementContract", SessionMode = SessionMode.Required, CallbackContract = typeof(IServicePaymentManagementContractCallback))]
	public interface IPaymentDevice
	{
		[OperationContract] bool PaymentLoad(Dictionary<EPaymentSettings, string> dicoparam);
		[OperationContract] void PaymentRegisterCallBack();
		[OperationContract] EServiceCode PaymentOpenSession(ulong dwSession, double Amount, bool bAccessFee, ulong dwPaymentTypes);
		[OperationContract] EServiceCode PaymentCloseSession(out bool bPrintedReceipt, ulong dwSession);
		[OperationContract] void PaymentSuspend(ulong dwSession, bool bRefund);
		[OperationContract] EServiceCode PaymentRefund(ulong dwSession, double RefundAmount);
		[OperationContract] EServiceCode PaymentCheckStatus(out long Status, out double InsertedAmount, ulong dwSession);
		[OperationContract] bool PaymentGetPaymentType(out long Type, ulong dwSession);
		[OperationContract] bool PaymentGetCashbackSupportedAmounts(out double MinAmount, out double MaxAmount, ulong dwSession);
	}

	// A cash machine without change: takes notes, reports each one, suspends and closes on request.
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class FakePaymentDevice : IPaymentDevice
	{
		public Dictionary<EPaymentSettings, string> Settings;
		public double OpenedAmount;
		public ulong OpenedTypes;
		public bool Suspended, Closed;
		public double Refunded;
		IServicePaymentManagementContractCallback client;
		ulong session, inserted;
		EPaymentStatus status = EPaymentStatus.PAYMENT_STATUS_INIT;

		void Status(EPaymentStatus s) { status = s; client.PaymentStatusChanged(s); }
		public void Insert(ulong cents, string device = "NoteValidator") { inserted += cents; client.PaymentOnMoneyInserted(session, device, cents); }

		public bool PaymentLoad(Dictionary<EPaymentSettings, string> dicoparam) { Settings = dicoparam; return true; }
		public void PaymentRegisterCallBack() { client = OperationContext.Current.GetCallbackChannel<IServicePaymentManagementContractCallback>(); }
		public EServiceCode PaymentOpenSession(ulong dwSession, double Amount, bool bAccessFee, ulong dwPaymentTypes)
		{
			session = dwSession; OpenedAmount = Amount; OpenedTypes = dwPaymentTypes; inserted = 0;
			Status(EPaymentStatus.PAYMENT_STATUS_AWAITING);
			return EServiceCode.SERVICE_OK;
		}
		public EServiceCode PaymentCloseSession(out bool bPrintedReceipt, ulong dwSession) { bPrintedReceipt = false; Closed = dwSession == session; Status(EPaymentStatus.PAYMENT_STATUS_OK); return EServiceCode.SERVICE_OK; }
		public void PaymentSuspend(ulong dwSession, bool bRefund) { Suspended = true; Status(EPaymentStatus.PAYMENT_STATUS_SUSPENDED); }
		public EServiceCode PaymentRefund(ulong dwSession, double RefundAmount) { Refunded = RefundAmount; Status(EPaymentStatus.PAYMENT_STATUS_OK); return EServiceCode.SERVICE_OK; }
		public EServiceCode PaymentCheckStatus(out long Status, out double InsertedAmount, ulong dwSession) { Status = (long)status; InsertedAmount = inserted; return EServiceCode.SERVICE_OK; }
		public bool PaymentGetPaymentType(out long Type, ulong dwSession) { Type = 2; return true; }
		public bool PaymentGetCashbackSupportedAmounts(out double MinAmount, out double MaxAmount, ulong dwSession) { MinAmount = MaxAmount = 0; return false; }
	}

	// The operations of the printer spooler that a print job calls.
	[ServiceContract(Name = "IPrinterSpoolerContract", SessionMode = SessionMode.Required, CallbackContract = typeof(IPrinterSpoolerContractCallback))]
	public interface IPrinterDevice
	{
		[OperationContract] void Connect();
		[OperationContract] bool IsPrinterSpoolerServiceInitialized();
		[OperationContract] void ResetAllSessions();
		[OperationContract] void OpenSession(Guid SessionGUID);
		[OperationContract] bool Allocate(Guid SessionGUID, string sFormatID, uint uiCopyNb);
		[OperationContract] bool Free(Guid SessionGUID, string sFormatID, uint uiCopyNb);
		[OperationContract] Guid AddJob(Guid SessionGUID, string sFormatID, uint uiCopyNb);
		[OperationContract] Guid[] StrategyComputing(Guid SessionGUID);
		[OperationContract] void PrintJob(Guid sessionGUID, Guid jobGUID, string imageFile);
	}

	// A printer that finishes every job as soon as it gets its image.
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class FakePrinterDevice : IPrinterDevice
	{
		public List<string> Added = new List<string>(), Printed = new List<string>();
		IPrinterSpoolerContractCallback client;
		List<Guid> jobs = new List<Guid>();

		public void Connect() { client = OperationContext.Current.GetCallbackChannel<IPrinterSpoolerContractCallback>(); }
		public bool IsPrinterSpoolerServiceInitialized() { return true; }
		public void ResetAllSessions() { }
		public void OpenSession(Guid SessionGUID) { jobs.Clear(); }
		public bool Allocate(Guid SessionGUID, string sFormatID, uint uiCopyNb) { return true; }
		public bool Free(Guid SessionGUID, string sFormatID, uint uiCopyNb) { return true; }
		public Guid AddJob(Guid SessionGUID, string sFormatID, uint uiCopyNb) { Added.Add(sFormatID + " x" + uiCopyNb); jobs.Add(Guid.NewGuid()); return jobs[jobs.Count - 1]; }
		public Guid[] StrategyComputing(Guid SessionGUID) { return jobs.ToArray(); }
		public void PrintJob(Guid sessionGUID, Guid jobGUID, string imageFile) { Printed.Add(imageFile); client.OnJobFinishedEventHandler(sessionGUID, jobGUID, false, 0); }
	}
}
