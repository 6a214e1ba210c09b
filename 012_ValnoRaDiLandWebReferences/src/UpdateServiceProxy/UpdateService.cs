namespace ValnoRa.DiLand.WebReferences.UpdateServiceProxy {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <remarks>Client of the software update service: only the calls the programs make.</remarks>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "UpdateServiceSoap", Namespace = "http://tempuri.org/")]
    public class UpdateService : SoapHttpClientProtocol {

        public UpdateService() {
            this.Url = global::ValnoRa.DiLand.WebReferences.Properties.Settings.Default.ValnoRa_DiLand_WebReferences_UpdateServiceProxy_UpdateService;
        }

        [SoapDocumentMethod("http://tempuri.org/GetLatestVersion")]
        public string GetLatestVersion(SoftwareUpdateRequest request) {
            return ((string)(this.Invoke("GetLatestVersion", new object[] { request })[0]));
        }
    }

    public class SoftwareUpdateRequest {
        public string Culture { get; set; }
        public string InstalledVersion { get; set; }
        public string OSVersion { get; set; }
        public int ProcessorCount { get; set; }
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public string SoftwareUpdateCode { get; set; }
        public string UICulture { get; set; }
        public string UpdateLabel { get; set; }
        public SoftwareUpdateType UpdateType { get; set; }
    }

    public enum SoftwareUpdateType {
        Installation,
        ManualUpdate,
        AutoUpdate,
    }
}
