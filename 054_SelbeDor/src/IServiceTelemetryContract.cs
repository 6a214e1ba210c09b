[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IServiceTelemetryContract")]
public interface IServiceTelemetryContract {
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Unload", ReplyAction="http://tempuri.org/IServiceContractBase/UnloadResponse")]
    void Unload(bool bNotifyServicesController);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Ping", ReplyAction="http://tempuri.org/IServiceContractBase/PingResponse")]
    bool Ping();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceContractBase/Diagnostic", ReplyAction="http://tempuri.org/IServiceContractBase/DiagnosticResponse")]
    bool Diagnostic(out string sDiagnosticReport);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceTelemetryContract/RunTelemetryAgent")]
    void RunTelemetryAgent();
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceTelemetryContract/Pause")]
    void Pause();
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceTelemetryContract/Resume")]
    void Resume();
}
