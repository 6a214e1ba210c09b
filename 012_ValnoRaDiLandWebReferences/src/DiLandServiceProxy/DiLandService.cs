namespace ValnoRa.DiLand.WebReferences.DiLandServiceProxy {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <remarks>Client of the DiLand service: only the calls the programs make.</remarks>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "DiLandServiceSoap", Namespace = "http://tempuri.org/")]
    public class DiLandService : SoapHttpClientProtocol {

        public DiLandService() {
            this.Url = global::ValnoRa.DiLand.WebReferences.Properties.Settings.Default.ValnoRa_DiLand_WebReferences_DiLandServiceProxy_ActivationService;
        }

        public SecurityInfo SecurityInfoValue { get; set; }

        [SoapHeader("SecurityInfoValue")]
        [SoapDocumentMethod("http://tempuri.org/GetUpdatedTranslations")]
        public string GetUpdatedTranslations() {
            return ((string)(this.Invoke("GetUpdatedTranslations", new object[0])[0]));
        }
    }

    public class SecurityInfo : SoapHeader {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
