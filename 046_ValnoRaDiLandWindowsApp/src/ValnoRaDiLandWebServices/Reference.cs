namespace ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetUpdateUrlRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetUpdateUrl", Namespace="http://valnora.net/", Order=0)]
        public ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlRequestBody Body;
        
        public GetUpdateUrlRequest() {
        }
        
        public GetUpdateUrlRequest(ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetUpdateUrlResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetUpdateUrlResponse", Namespace="http://valnora.net/", Order=0)]
        public ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlResponseBody Body;
        
        public GetUpdateUrlResponse() {
        }
        
        public GetUpdateUrlResponse(ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://valnora.net/")]
    public class GetUpdateUrlResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetUpdateUrlResult;
        
        public GetUpdateUrlResponseBody() {
        }
        
        public GetUpdateUrlResponseBody(string GetUpdateUrlResult) {
            this.GetUpdateUrlResult = GetUpdateUrlResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class DiLandServiceSoapClient : System.ServiceModel.ClientBase<ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.DiLandServiceSoap>, ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.DiLandServiceSoap {
        
        public DiLandServiceSoapClient() {
        }
        
        public DiLandServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DiLandServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DiLandServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DiLandServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlResponse ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.DiLandServiceSoap.GetUpdateUrl(ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlRequest request) {
            return base.Channel.GetUpdateUrl(request);
        }
        
        public string GetUpdateUrl(string id, string parameters) {
            ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlRequest inValue = new ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlRequest();
            inValue.Body = new ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlRequestBody();
            inValue.Body.id = id;
            inValue.Body.parameters = parameters;
            ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlResponse retVal = ((ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.DiLandServiceSoap)(this)).GetUpdateUrl(inValue);
            return retVal.Body.GetUpdateUrlResult;
        }
    }
}
