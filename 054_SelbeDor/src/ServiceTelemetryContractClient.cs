[System.Diagnostics.DebuggerStepThroughAttribute()]
public partial class ServiceTelemetryContractClient : System.ServiceModel.ClientBase<IServiceTelemetryContract> {
    
    public ServiceTelemetryContractClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public bool Ping() {
        return base.Channel.Ping();
    }
    
    public void Pause() {
        base.Channel.Pause();
    }
    
    public void Resume() {
        base.Channel.Resume();
    }
}
