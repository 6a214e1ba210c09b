[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IServiceStatus")]
public interface IServiceStatus {
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceStatus/SetStatus")]
    void SetStatus(int nModuleGuid, ProxyServicesController.EServiceStatus eStatus);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceStatus/ReloadAllServices")]
    void ReloadAllServices();
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceStatus/UnloadAllServices")]
    void UnloadAllServices();
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceStatus/UnloadService")]
    void UnloadService(int nModuleGuid);
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IServiceStatus/LoadService")]
    void LoadService(int nModuleGuid);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceStatus/GetModuleStatus", ReplyAction="http://tempuri.org/IServiceStatus/GetModuleStatusResponse")]
    ProxyServicesController.EServiceStatus GetModuleStatus(int nModuleGuid);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceStatus/GetServicesList", ReplyAction="http://tempuri.org/IServiceStatus/GetServicesListResponse")]
    int[] GetServicesList();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceStatus/GetServiceName", ReplyAction="http://tempuri.org/IServiceStatus/GetServiceNameResponse")]
    string GetServiceName(int nModuleGuid);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IServiceStatus/GetServiceInformation", ReplyAction="http://tempuri.org/IServiceStatus/GetServiceInformationResponse")]
    string GetServiceInformation(int nModuleGuid);
}
