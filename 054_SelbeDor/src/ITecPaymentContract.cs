[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="ITecPaymentContract", SessionMode=System.ServiceModel.SessionMode.Required)]
public interface ITecPaymentContract {
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecPaymentContract/TecConfig_Initialize", ReplyAction="http://tempuri.org/ITecPaymentContract/TecConfig_InitializeResponse")]
    ServicePaymentManagement.Contract.EServiceCode TecConfig_Initialize();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecPaymentContract/TecConfig_GetDevicesList", ReplyAction="http://tempuri.org/ITecPaymentContract/TecConfig_GetDevicesListResponse")]
    ServicePaymentManagement.Contract.EServiceCode TecConfig_GetDevicesList(out string[] devicesList, ServicePaymentManagement.Contract.EPaymentType deviceType);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecPaymentContract/TecConfig_GetDeviceInfo", ReplyAction="http://tempuri.org/ITecPaymentContract/TecConfig_GetDeviceInfoResponse")]
    ServicePaymentManagement.Contract.EServiceCode TecConfig_GetDeviceInfo(out ServicePaymentManagement.Contract.EPaymentType deviceType, out bool bDeviceUsed, out string sDeviceTypeConfigId, out System.Collections.Generic.Dictionary<string, string> additionalInfos, string sDeviceId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecPaymentContract/TecConfig_SetDeviceInfo", ReplyAction="http://tempuri.org/ITecPaymentContract/TecConfig_SetDeviceInfoResponse")]
    ServicePaymentManagement.Contract.EServiceCode TecConfig_SetDeviceInfo(string sDeviceId, bool bDeviceUsed, System.Collections.Generic.Dictionary<string, string> additionalInfos);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecPaymentContract/TecConfig_GetDeviceTypeInfos", ReplyAction="http://tempuri.org/ITecPaymentContract/TecConfig_GetDeviceTypeInfosResponse")]
    ServicePaymentManagement.Contract.EServiceCode TecConfig_GetDeviceTypeInfos(out System.Collections.Generic.Dictionary<string, string> deviceInfos, string sDeviceId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecPaymentContract/TecConfig_SetDeviceTypeInfos", ReplyAction="http://tempuri.org/ITecPaymentContract/TecConfig_SetDeviceTypeInfosResponse")]
    ServicePaymentManagement.Contract.EServiceCode TecConfig_SetDeviceTypeInfos(string sDeviceId, System.Collections.Generic.Dictionary<string, string> deviceInfos);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecPaymentContract/TecConfig_GetDeviceTypeChannelInfos", ReplyAction="http://tempuri.org/ITecPaymentContract/TecConfig_GetDeviceTypeChannelInfosResponse")]
    ServicePaymentManagement.Contract.EServiceCode TecConfig_GetDeviceTypeChannelInfos(out System.Collections.Generic.Dictionary<string, string> channelInfos, string sDeviceId, int nChannelId);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITecPaymentContract/TecConfig_SetDeviceTypeChannelInfos", ReplyAction="http://tempuri.org/ITecPaymentContract/TecConfig_SetDeviceTypeChannelInfosResponse")]
    ServicePaymentManagement.Contract.EServiceCode TecConfig_SetDeviceTypeChannelInfos(string sDeviceId, int nChannelId, System.Collections.Generic.Dictionary<string, string> channelInfos);
}
