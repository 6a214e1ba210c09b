namespace ValnoRa.DiLand.WebReferences.StorageServiceProxy {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <remarks>Client of the storage service: only the calls the programs make.</remarks>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "StorageServiceSoap", Namespace = "http://tempuri.org/")]
    public class StorageService : SoapHttpClientProtocol {

        public StorageService() {
            this.Url = global::ValnoRa.DiLand.WebReferences.Properties.Settings.Default.ValnoRa_DiLand_WebReferences_StorageServiceProxy_StorageService;
        }

        [SoapDocumentMethod("http://tempuri.org/GetStorageContent")]
        public string GetStorageContent(string storageName) {
            return ((string)(this.Invoke("GetStorageContent", new object[] { storageName })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetDownloadFileFromStorageUriPattern")]
        public string GetDownloadFileFromStorageUriPattern() {
            return ((string)(this.Invoke("GetDownloadFileFromStorageUriPattern", new object[0])[0]));
        }
    }
}
