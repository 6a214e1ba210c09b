#pragma warning disable 1591

namespace ServiceConnectionManagement.Contracts {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ServiceConnectionManagementContractClient : System.ServiceModel.DuplexClientBase<ServiceConnectionManagement.Contracts.IServiceConnectionManagementContract>, ServiceConnectionManagement.Contracts.IServiceConnectionManagementContract {
        
        public ServiceConnectionManagementContractClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public ServiceConnectionManagementContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }
        
        public ServiceConnectionManagementContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceConnectionManagementContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceConnectionManagementContractClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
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
        
        public void ConnectNetwork(int context, int priority) {
            base.Channel.ConnectNetwork(context, priority);
        }
        
        public void DisconnectNetwork() {
            base.Channel.DisconnectNetwork();
        }
        
        public void DisconnectNetworkSync() {
            base.Channel.DisconnectNetworkSync();
        }
        
        public void ConnectDefaultNetwork(int priority) {
            base.Channel.ConnectDefaultNetwork(priority);
        }
        
        public bool ConnectDefaultNetworkSync(int priority) {
            return base.Channel.ConnectDefaultNetworkSync(priority);
        }
        
        public bool IsNetworkConnected() {
            return base.Channel.IsNetworkConnected();
        }
    }
}

#pragma warning restore 1591
