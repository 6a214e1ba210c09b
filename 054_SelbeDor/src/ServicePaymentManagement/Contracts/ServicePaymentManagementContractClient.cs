#pragma warning disable 1591

namespace ServicePaymentManagement.Contracts {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServicePaymentManagementContractClient : System.ServiceModel.DuplexClientBase<ServicePaymentManagement.Contracts.IServicePaymentManagementContract>, ServicePaymentManagement.Contracts.IServicePaymentManagementContract {
        
        public ServicePaymentManagementContractClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public ServicePaymentManagementContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public ServicePaymentManagementContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServicePaymentManagementContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServicePaymentManagementContractClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public void Unload(bool bNotifyServicesController) {
            base.Channel.Unload(bNotifyServicesController);
        }
        
        public bool Ping() {
            return base.Channel.Ping();
        }
        
        public bool Diagnostic(out string sDiagnosticReport) {
            return base.Channel.Diagnostic(out sDiagnosticReport);
        }
        
        public bool PaymentLoad(System.Collections.Generic.Dictionary<ServicePaymentManagement.Contract.EPaymentSettings, string> dicoparam) {
            return base.Channel.PaymentLoad(dicoparam);
        }
        
        public void PaymentUnload() {
            base.Channel.PaymentUnload();
        }
        
        public ServicePaymentManagement.Contract.EServiceCode PaymentOpenSession(ulong dwSession, double Amount, bool bAccessFee, ulong dwPaymentTypes) {
            return base.Channel.PaymentOpenSession(dwSession, Amount, bAccessFee, dwPaymentTypes);
        }
        
        public ServicePaymentManagement.Contract.EServiceCode PaymentCloseSession(out bool bPrintedReceipt, ulong dwSession) {
            return base.Channel.PaymentCloseSession(out bPrintedReceipt, dwSession);
        }
        
        public void PaymentSuspend(ulong dwSession, bool bRefund) {
            base.Channel.PaymentSuspend(dwSession, bRefund);
        }
        
        public ServicePaymentManagement.Contract.EServiceCode PaymentResume(ulong dwSession, double Amount, bool bAccessFee, ulong dwPaymentTypes) {
            return base.Channel.PaymentResume(dwSession, Amount, bAccessFee, dwPaymentTypes);
        }
        
        public void PaymentCashback(ulong dwSession, double CashbackAmount) {
            base.Channel.PaymentCashback(dwSession, CashbackAmount);
        }
        
        public ServicePaymentManagement.Contract.EServiceCode PaymentRefund(ulong dwSession, double RefundAmount) {
            return base.Channel.PaymentRefund(dwSession, RefundAmount);
        }
        
        public ServicePaymentManagement.Contract.EServiceCode PaymentCheckStatus(out long Status, out double InsertedAmount, ulong dwSession) {
            return base.Channel.PaymentCheckStatus(out Status, out InsertedAmount, dwSession);
        }
        
        public bool PaymentGetConfiguredPaymentType(out long Type) {
            return base.Channel.PaymentGetConfiguredPaymentType(out Type);
        }
        
        public bool PaymentGetPaymentType(out long Type, ulong dwSession) {
            return base.Channel.PaymentGetPaymentType(out Type, dwSession);
        }
        
        public bool PaymentGetSupportedAmounts(out double MinAmount, out double MaxAmount, ulong dwSession, bool bAccessFee, ulong dwPaymentTypes) {
            return base.Channel.PaymentGetSupportedAmounts(out MinAmount, out MaxAmount, dwSession, bAccessFee, dwPaymentTypes);
        }
        
        public bool PaymentGetCashbackSupportedAmounts(out double MinAmount, out double MaxAmount, ulong dwSession) {
            return base.Channel.PaymentGetCashbackSupportedAmounts(out MinAmount, out MaxAmount, dwSession);
        }
        
        public void PaymentActionMaintenance(ulong dwSession, ulong dwPaymentTypes, ServicePaymentManagement.Contract.EPaymentActionMaintenance Action, int level) {
            base.Channel.PaymentActionMaintenance(dwSession, dwPaymentTypes, Action, level);
        }
        
        public bool PaymentEmptyMoneyBox(out double pMoneyCollected) {
            return base.Channel.PaymentEmptyMoneyBox(out pMoneyCollected);
        }
        
        public void PaymentRegisterCallBack() {
            base.Channel.PaymentRegisterCallBack();
        }
        
        public void SetCreditCardContract(string contractId) {
            base.Channel.SetCreditCardContract(contractId);
        }
        
        public void PaymentUnRegisterCallBack() {
            base.Channel.PaymentUnRegisterCallBack();
        }
        
        public void PaymentSetLanguage(string language) {
            base.Channel.PaymentSetLanguage(language);
        }
    }
}

#pragma warning restore 1591
