[System.Diagnostics.DebuggerStepThroughAttribute()]
public partial class ServiceStatusClient : System.ServiceModel.ClientBase<IServiceStatus> {
    
    public ServiceStatusClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public void ReloadAllServices() {
        base.Channel.ReloadAllServices();
    }
    
    public ProxyServicesController.EServiceStatus GetModuleStatus(int nModuleGuid) {
        return base.Channel.GetModuleStatus(nModuleGuid);
    }
}
