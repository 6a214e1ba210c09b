namespace ServicePaymentManagement.Contracts {
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IServicePaymentManagementContract", CallbackContract=typeof(IServicePaymentManagementContractCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
public interface IServicePaymentManagementContract {
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Unload", ReplyAction="http://tempuri.org/IServiceContractBase/UnloadResponse")]
    void Unload(bool bNotifyServicesController);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Ping", ReplyAction="http://tempuri.org/IServiceContractBase/PingResponse")]
    bool Ping();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Diagnostic", ReplyAction="http://tempuri.org/IServiceContractBase/DiagnosticResponse")]
    bool Diagnostic(out string sDiagnosticReport);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentLoad", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentLoadResponse")]
    bool PaymentLoad(System.Collections.Generic.Dictionary<ServicePaymentManagement.Contract.EPaymentSettings, string> dicoparam);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentUnload", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentUnloadResponse")]
    void PaymentUnload();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentOpenSession", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentOpenSessionResponse")]
    ServicePaymentManagement.Contract.EServiceCode PaymentOpenSession(ulong dwSession, double Amount, bool bAccessFee, ulong dwPaymentTypes);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentCloseSession", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentCloseSessionResponse")]
    ServicePaymentManagement.Contract.EServiceCode PaymentCloseSession(out bool bPrintedReceipt, ulong dwSession);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentSuspend", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentSuspendResponse")]
    void PaymentSuspend(ulong dwSession, bool bRefund);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentResume", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentResumeResponse")]
    ServicePaymentManagement.Contract.EServiceCode PaymentResume(ulong dwSession, double Amount, bool bAccessFee, ulong dwPaymentTypes);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentCashback", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentCashbackResponse")]
    void PaymentCashback(ulong dwSession, double CashbackAmount);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentRefund", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentRefundResponse")]
    ServicePaymentManagement.Contract.EServiceCode PaymentRefund(ulong dwSession, double RefundAmount);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentCheckStatus", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentCheckStatusResponse")]
    ServicePaymentManagement.Contract.EServiceCode PaymentCheckStatus(out long Status, out double InsertedAmount, ulong dwSession);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentGetConfiguredPaymentType", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentGetConfiguredPaymentTypeResponse")]
    bool PaymentGetConfiguredPaymentType(out long Type);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentGetPaymentType", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentGetPaymentTypeResponse")]
    bool PaymentGetPaymentType(out long Type, ulong dwSession);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentGetSupportedAmounts", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentGetSupportedAmountsResponse")]
    bool PaymentGetSupportedAmounts(out double MinAmount, out double MaxAmount, ulong dwSession, bool bAccessFee, ulong dwPaymentTypes);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentGetCashbackSupportedAmounts", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentGetCashbackSupportedAmountsResponse")]
    bool PaymentGetCashbackSupportedAmounts(out double MinAmount, out double MaxAmount, ulong dwSession);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentActionMaintenance", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentActionMaintenanceResponse")]
    void PaymentActionMaintenance(ulong dwSession, ulong dwPaymentTypes, ServicePaymentManagement.Contract.EPaymentActionMaintenance Action, int level);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentEmptyMoneyBox", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentEmptyMoneyBoxResponse")]
    bool PaymentEmptyMoneyBox(out double pMoneyCollected);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentRegisterCallBack", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentRegisterCallBackResponse")]
    void PaymentRegisterCallBack();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/SetCreditCardContract", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/SetCreditCardContractResponse")]
    void SetCreditCardContract(string contractId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentUnRegisterCallBack", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentUnRegisterCallBackResponse")]
    void PaymentUnRegisterCallBack();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServicePaymentManagementContract/PaymentSetLanguage", ReplyAction="http://tempuri.org/IServicePaymentManagementContract/PaymentSetLanguageResponse")]
    void PaymentSetLanguage(string language);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IServicePaymentManagementContractCallback {
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServicePaymentManagementContract/PaymentStatusChanged")]
    void PaymentStatusChanged(ServicePaymentManagement.Contract.EPaymentStatus NewStatus);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServicePaymentManagementContract/PaymentOnMoneyInserted")]
    void PaymentOnMoneyInserted(ulong Session, string deviceType, ulong Amount);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServicePaymentManagementContract/PaymentOnMoneyCashedBack")]
    void PaymentOnMoneyCashedBack(ulong Session, string deviceType, ulong Amount);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServicePaymentManagementContract/PaymentOnMoneyRefunded")]
    void PaymentOnMoneyRefunded(ulong Session, string deviceType, ulong Amount);
}
}

namespace LanleDor
{
	public enum ECoinDeviceType { None, CoinAcceptor, CoinChanger }
	public enum EDravezaTool { TicketZ }
	public enum ENetworkConnectionType { GPRS, Modem3G, Lan, None }
	public enum EPaymentDeviceType { CB, CoinAcceptor, Note, CoinChanger, Sms, PrepaidCard, PinCode, None, MANUAL }

	public enum EMoneygramStatus { Cancelled, Successful}
}
