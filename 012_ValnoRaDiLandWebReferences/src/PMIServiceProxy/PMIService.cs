namespace ValnoRa.DiLand.WebReferences.PMIServiceProxy {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <remarks>Client of the PMI lab service: only the calls the programs make.</remarks>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "PMIServiceSoap", Namespace = "http://tempuri.org/")]
    public class PMIService : SoapHttpClientProtocol {

        public PMIService() {
            this.Url = global::ValnoRa.DiLand.WebReferences.Properties.Settings.Default.ValnoRa_DiLand_WebReferences_PMIServiceProxy_PMIService;
        }

        [SoapDocumentMethod("http://tempuri.org/RegisterOrder")]
        public void RegisterOrder(string payloadID, string directory, PMIOrderInfo order) {
            this.Invoke("RegisterOrder", new object[] { payloadID, directory, order });
        }

        [SoapDocumentMethod("http://tempuri.org/ConfirmOrder")]
        public void ConfirmOrder(string payloadID, string message) {
            this.Invoke("ConfirmOrder", new object[] { payloadID, message });
        }

        [SoapDocumentMethod("http://tempuri.org/GetUploadOrderFileUri")]
        public string GetUploadOrderFileUri() {
            return ((string)(this.Invoke("GetUploadOrderFileUri", new object[0])[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/FileExists")]
        public bool FileExists(string order, string filename, string hash) {
            return ((bool)(this.Invoke("FileExists", new object[] { order, filename, hash })[0]));
        }
    }

    public class PMIOrderInfo {
        public string DeliverTo { get; set; }
        public string EndUserName { get; set; }
        public string EndUserPhone { get; set; }
        public string EndUserEmail { get; set; }
        public string EnvelopeNumber { get; set; }
        public string ShopCode { get; set; }
        public PMIOrderLineInfo[] Lines { get; set; }
    }

    public class PMIOrderLineInfo {
        public string Code { get; set; }
        public string Description { get; set; }
        public int Quantity { get; set; }
    }
}
