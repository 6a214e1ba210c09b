using System.CodeDom.Compiler;


[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class TecPaymentContractClient : System.ServiceModel.ClientBase<ITecPaymentContract>, ITecPaymentContract
{
    
    public TecPaymentContractClient() : 
            base()
    {
    }
    
    public TecPaymentContractClient(string endpointConfigurationName) : 
            base(endpointConfigurationName)
    {
    }
    
    public TecPaymentContractClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress)
    {
    }
    
    public TecPaymentContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress)
    {
    }
    
    public TecPaymentContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress)
    {
    }
    
    public ServicePaymentManagement.Contract.EServiceCode TecConfig_Initialize()
    {
        return base.Channel.TecConfig_Initialize();
    }
    
    public ServicePaymentManagement.Contract.EServiceCode TecConfig_GetDevicesList(out string[] devicesList, ServicePaymentManagement.Contract.EPaymentType deviceType)
    {
        return base.Channel.TecConfig_GetDevicesList(out devicesList, deviceType);
    }
    
    public ServicePaymentManagement.Contract.EServiceCode TecConfig_GetDeviceInfo(out ServicePaymentManagement.Contract.EPaymentType deviceType, out bool bDeviceUsed, out string sDeviceTypeConfigId, out System.Collections.Generic.Dictionary<string, string> additionalInfos, string sDeviceId)
    {
        return base.Channel.TecConfig_GetDeviceInfo(out deviceType, out bDeviceUsed, out sDeviceTypeConfigId, out additionalInfos, sDeviceId);
    }
    
    public ServicePaymentManagement.Contract.EServiceCode TecConfig_SetDeviceInfo(string sDeviceId, bool bDeviceUsed, System.Collections.Generic.Dictionary<string, string> additionalInfos)
    {
        return base.Channel.TecConfig_SetDeviceInfo(sDeviceId, bDeviceUsed, additionalInfos);
    }
    
    public ServicePaymentManagement.Contract.EServiceCode TecConfig_GetDeviceTypeInfos(out System.Collections.Generic.Dictionary<string, string> deviceInfos, string sDeviceId)
    {
        return base.Channel.TecConfig_GetDeviceTypeInfos(out deviceInfos, sDeviceId);
    }
    
    public ServicePaymentManagement.Contract.EServiceCode TecConfig_SetDeviceTypeInfos(string sDeviceId, System.Collections.Generic.Dictionary<string, string> deviceInfos)
    {
        return base.Channel.TecConfig_SetDeviceTypeInfos(sDeviceId, deviceInfos);
    }
    
    public ServicePaymentManagement.Contract.EServiceCode TecConfig_GetDeviceTypeChannelInfos(out System.Collections.Generic.Dictionary<string, string> channelInfos, string sDeviceId, int nChannelId)
    {
        return base.Channel.TecConfig_GetDeviceTypeChannelInfos(out channelInfos, sDeviceId, nChannelId);
    }
    
    public ServicePaymentManagement.Contract.EServiceCode TecConfig_SetDeviceTypeChannelInfos(string sDeviceId, int nChannelId, System.Collections.Generic.Dictionary<string, string> channelInfos)
    {
        return base.Channel.TecConfig_SetDeviceTypeChannelInfos(sDeviceId, nChannelId, channelInfos);
    }
}
