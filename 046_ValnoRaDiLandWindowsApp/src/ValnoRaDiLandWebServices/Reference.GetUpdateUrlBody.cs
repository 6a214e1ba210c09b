namespace ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices {


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.example/")]
    public partial class GetUpdateUrlRequestBody {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string fileNameTemplate;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        public int versionNumber;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        public string currentFileVersion;
        /// <summary>
        /// Initializes a new instance of the <see cref="GetUpdateUrlRequestBody"/> class.
        /// </summary>
        public GetUpdateUrlRequestBody() {
        }
        
        public GetUpdateUrlRequestBody(string fileNameTemplate, int versionNumber, string currentFileVersion) {
            this.fileNameTemplate = fileNameTemplate;
            this.versionNumber = versionNumber;
            this.currentFileVersion = currentFileVersion;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetUpdateUrlRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://services.example/", Order=0)]
        public ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlRequestBody GetUpdateUrl;
        /// <summary>
        /// Initializes a new instance of the <see cref="GetUpdateUrlRequest"/> class.
        /// </summary>
        public GetUpdateUrlRequest() {
        }
        
        public GetUpdateUrlRequest(ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlRequestBody GetUpdateUrl) {
            this.GetUpdateUrl = GetUpdateUrl;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://services.example/")]
    public partial class GetUpdateUrlResponseBody {
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        public string GetUpdateUrlResult;
        /// <summary>
        /// Initializes a new instance of the <see cref="GetUpdateUrlResponseBody"/> class.
        /// </summary>
        public GetUpdateUrlResponseBody() {
        }
        
        public GetUpdateUrlResponseBody(string GetUpdateUrlResult) {
            this.GetUpdateUrlResult = GetUpdateUrlResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class GetUpdateUrlResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://services.example/", Order=0)]
        public ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlResponseBody GetUpdateUrlResponse1;
        /// <summary>
        /// Initializes a new instance of the <see cref="GetUpdateUrlResponse"/> class.
        /// </summary>
        public GetUpdateUrlResponse() {
        }
        
        public GetUpdateUrlResponse(ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlResponseBody GetUpdateUrlResponse1) {
            this.GetUpdateUrlResponse1 = GetUpdateUrlResponse1;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://services.example/", ConfigurationName="ValnoRaDiLandWebServices.DiLandServiceSoap")]
    public interface DiLandServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://services.example/GetUpdateUrl", ReplyAction="*")]
        ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlResponse GetUpdateUrl(ValnoRa.DiLand.WindowsApp.ValnoRaDiLandWebServices.GetUpdateUrlRequest request);
    }
}
