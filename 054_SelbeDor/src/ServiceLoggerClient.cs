[System.Diagnostics.DebuggerStepThroughAttribute()]
public partial class ServiceLoggerClient : System.ServiceModel.ClientBase<IServiceLogger> {
    
    public ServiceLoggerClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public bool Ping() {
        return base.Channel.Ping();
    }
    
    public void WriteLog(string sSender, ProxyServiceLogger.ELogCriticity eCriticity, string sText) {
        base.Channel.WriteLog(sSender, eCriticity, sText);
    }
}
