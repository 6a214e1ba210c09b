[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="ITechServiceConnectionManagementContract")]
public interface ITechServiceConnectionManagementContract {
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/StartTechSession", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/StartTechSessionResponse")]
    void StartTechSession();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/CloseTechSession", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/CloseTechSessionResponse")]
    void CloseTechSession(bool bMustRestartService);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/CheckConnectionAvailability", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/CheckConnectionAvailabilityResponse")]
    bool CheckConnectionAvailability();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/GetErrorDescription", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/GetErrorDescriptionResponse")]
    string GetErrorDescription();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/RestoreSettings", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/RestoreSettingsResponse")]
    void RestoreSettings();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/SaveSettings", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/SaveSettingsResponse")]
    void SaveSettings();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/SetGPRSSettings", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/SetGPRSSettingsResponse")]
    void SetGPRSSettings(ServiceConnectionManagement.Contract.SGPRSSettings gprsSettings);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/SetActiveConnection", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/SetActiveConnectionResponse")]
    void SetActiveConnection(ServiceConnectionManagement.Contract.EConnectionType connectionType);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/GetGPRSSettings", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/GetGPRSSettingsResponse")]
    ServiceConnectionManagement.Contract.SGPRSSettings GetGPRSSettings(int context);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/GetActiveConnection", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/GetActiveConnectionResponse")]
    ServiceConnectionManagement.Contract.EConnectionType GetActiveConnection();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/GetMachineType", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/GetMachineTypeResponse")]
    string GetMachineType();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/ImportConfigurationFileContent", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/ImportConfigurationFileContentResponse")]
    void ImportConfigurationFileContent(string sFileContent);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITechServiceConnectionManagementContract/GetConfigurationFileContent", ReplyAction="http://tempuri.org/ITechServiceConnectionManagementContract/GetConfigurationFileContentResponse")]
    string GetConfigurationFileContent();
}
