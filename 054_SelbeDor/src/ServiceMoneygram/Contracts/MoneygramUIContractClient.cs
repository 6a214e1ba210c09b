#pragma warning disable 1591

namespace ServiceMoneygram.Contracts {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class MoneygramUIContractClient : System.ServiceModel.DuplexClientBase<ServiceMoneygram.Contracts.IMoneygramUIContract>, ServiceMoneygram.Contracts.IMoneygramUIContract {
        
        public MoneygramUIContractClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public MoneygramUIContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public MoneygramUIContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public MoneygramUIContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public MoneygramUIContractClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }
        
        public void Unload(bool bNotifyServicesController) {
            base.Channel.Unload(bNotifyServicesController);
        }
        
        public System.Threading.Tasks.Task UnloadAsync(bool bNotifyServicesController) {
            return base.Channel.UnloadAsync(bNotifyServicesController);
        }
        
        public bool Ping() {
            return base.Channel.Ping();
        }
        
        public System.Threading.Tasks.Task<bool> PingAsync() {
            return base.Channel.PingAsync();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ServiceMoneygram.Contracts.DiagnosticResponse ServiceMoneygram.Contracts.IMoneygramUIContract.Diagnostic(ServiceMoneygram.Contracts.DiagnosticRequest request) {
            return base.Channel.Diagnostic(request);
        }
        
        public bool Diagnostic(out string sDiagnosticReport) {
            ServiceMoneygram.Contracts.DiagnosticRequest inValue = new ServiceMoneygram.Contracts.DiagnosticRequest();
            ServiceMoneygram.Contracts.DiagnosticResponse retVal = ((ServiceMoneygram.Contracts.IMoneygramUIContract)(this)).Diagnostic(inValue);
            sDiagnosticReport = retVal.sDiagnosticReport;
            return retVal.DiagnosticResult;
        }
        
        public System.Threading.Tasks.Task<ServiceMoneygram.Contracts.DiagnosticResponse> DiagnosticAsync(ServiceMoneygram.Contracts.DiagnosticRequest request) {
            return base.Channel.DiagnosticAsync(request);
        }
        
        public void Show(bool ModeHandicape) {
            base.Channel.Show(ModeHandicape);
        }
        
        public System.Threading.Tasks.Task ShowAsync(bool ModeHandicape) {
            return base.Channel.ShowAsync(ModeHandicape);
        }
        
        public void Hide() {
            base.Channel.Hide();
        }
        
        public System.Threading.Tasks.Task HideAsync() {
            return base.Channel.HideAsync();
        }
        
        public void MoneygramUIRegisterCallBack() {
            base.Channel.MoneygramUIRegisterCallBack();
        }
        
        public System.Threading.Tasks.Task MoneygramUIRegisterCallBackAsync() {
            return base.Channel.MoneygramUIRegisterCallBackAsync();
        }
    }
}

#pragma warning restore 1591
