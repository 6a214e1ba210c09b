namespace ValnoRa.DiLand.WindowsApp.InTouchService {


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://intouch.example/")]
    public partial class RegisterEventRequestBody {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string eventDescription;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public string apiKey;
        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterEventRequestBody"/> class.
        /// </summary>
        public RegisterEventRequestBody() {
        }
        
        public RegisterEventRequestBody(string eventDescription, string apiKey) {
            this.eventDescription = eventDescription;
            this.apiKey = apiKey;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterEventRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://intouch.example/", Order=0)]
        public ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventRequestBody RegisterEvent;
        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterEventRequest"/> class.
        /// </summary>
        public RegisterEventRequest() {
        }
        
        public RegisterEventRequest(ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventRequestBody RegisterEvent) {
            this.RegisterEvent = RegisterEvent;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://intouch.example/")]
    public partial class RegisterEventResponseBody {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public int RegisterEventResult;
        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterEventResponseBody"/> class.
        /// </summary>
        public RegisterEventResponseBody() {
        }
        
        public RegisterEventResponseBody(int RegisterEventResult) {
            this.RegisterEventResult = RegisterEventResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class RegisterEventResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://intouch.example/", Order=0)]
        public ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventResponseBody RegisterEventResponse1;
        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterEventResponse"/> class.
        /// </summary>
        public RegisterEventResponse() {
        }
        
        public RegisterEventResponse(ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventResponseBody RegisterEventResponse1) {
            this.RegisterEventResponse1 = RegisterEventResponse1;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://intouch.example/", ConfigurationName="InTouchService.InTouchServiceSoap")]
    public interface InTouchServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://intouch.example/RegisterEvent", ReplyAction="*")]
        ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventResponse RegisterEvent(ValnoRa.DiLand.WindowsApp.InTouchService.RegisterEventRequest request);
    }
}
