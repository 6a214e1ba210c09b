namespace ValnoRa.DiLand.WindowsApp.InTouchService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegisterEventRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RegisterEvent", Namespace="http://intouch.valnora.net/", Order=0)]
        public ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventRequestBody Body;
        
        public RegisterEventRequest() {
        }
        
        public RegisterEventRequest(ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class InTouchServiceSoapClient : System.ServiceModel.ClientBase<ValnoRa.DiLand.WindowsApp.InTouchService.InTouchServiceSoap>, ValnoRa.DiLand.WindowsApp.InTouchService.InTouchServiceSoap {
        
        public InTouchServiceSoapClient() {
        }
        
        public InTouchServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public InTouchServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public InTouchServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public InTouchServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventResponse ValnoRa.DiLand.WindowsApp.InTouchService.InTouchServiceSoap.RegisterEvent(ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventRequest request) {
            return base.Channel.RegisterEvent(request);
        }
        
        public string RegisterEvent(string data) {
            ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventRequest inValue = new ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventRequest();
            inValue.Body = new ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventRequestBody();
            inValue.Body.data = data;
            ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventResponse retVal = ((ValnoRa.DiLand.WindowsApp.InTouchService.InTouchServiceSoap)(this)).RegisterEvent(inValue);
            return retVal.Body.RegisterEventResult;
        }
    }
}
