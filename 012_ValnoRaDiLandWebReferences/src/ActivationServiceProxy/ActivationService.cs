namespace ValnoRa.DiLand.WebReferences.ActivationServiceProxy {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <remarks>Client of the activation service: only the calls the programs make.</remarks>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ActivationServiceSoap", Namespace = "http://tempuri.org/")]
    public class ActivationService : SoapHttpClientProtocol {

        public ActivationService() {
            this.Url = global::ValnoRa.DiLand.WebReferences.Properties.Settings.Default.ValnoRa_DiLand_WebReferences_ActivationServiceProxy_ActivationService;
        }

        public SecurityInfo SecurityInfoValue { get; set; }

        [SoapHeader("SecurityInfoValue")]
        [SoapDocumentMethod("http://tempuri.org/ActivateBioLicense")]
        public ActivateBioLicenseResult ActivateBioLicense(ActivateBioLicenseParams parameters) {
            return ((ActivateBioLicenseResult)(this.Invoke("ActivateBioLicense", new object[] { parameters })[0]));
        }

        [SoapHeader("SecurityInfoValue")]
        [SoapDocumentMethod("http://tempuri.org/ActivateSticker")]
        public ActivateStickerResult ActivateSticker(ActivateStickerParams parameters) {
            return ((ActivateStickerResult)(this.Invoke("ActivateSticker", new object[] { parameters })[0]));
        }

        [SoapHeader("SecurityInfoValue")]
        [SoapDocumentMethod("http://tempuri.org/GetActivationNodesByCustomerCodes")]
        public string GetActivationNodesByCustomerCodes(string customerCodes) {
            return ((string)(this.Invoke("GetActivationNodesByCustomerCodes", new object[] { customerCodes })[0]));
        }

        [SoapHeader("SecurityInfoValue")]
        [SoapDocumentMethod("http://tempuri.org/GetInvalidActivations")]
        public string GetInvalidActivations() {
            return ((string)(this.Invoke("GetInvalidActivations", new object[0])[0]));
        }
    }

    public class SecurityInfo : SoapHeader {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class ActivateBioLicenseParams {
        public string CustomerCode { get; set; }
        public string SerialNumber { get; set; }
    }

    public class ActivateBioLicenseResult {
        public string BioLicenseCode { get; set; }
    }

    public class ActivateStickerParams {
        public string CustomerCode { get; set; }
        public string ProductCode { get; set; }
        public string SerialNumber { get; set; }
        public string HardwareDetails { get; set; }
    }

    public class ActivateStickerResult {
        public string ActivationCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
