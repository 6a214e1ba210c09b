namespace ValnoRa.DiLand.WebReferences.DiLifeServiceProxy {
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <remarks>Client of the DiLife shop service: only the calls the programs make.</remarks>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "DiLifeServiceSoap", Namespace = "http://tempuri.org/")]
    public class DiLifeService : SoapHttpClientProtocol {

        public DiLifeService() {
            this.Url = global::ValnoRa.DiLand.WebReferences.Properties.Settings.Default.ValnoRa_DiLand_WebReferences_DiLifeServiceProxy_DiLifeService;
        }

        [SoapDocumentMethod("http://tempuri.org/GetShopConfiguration")]
        public ShopConfiguration GetShopConfiguration(string login, string password, DateTime lastUpdate) {
            return ((ShopConfiguration)(this.Invoke("GetShopConfiguration", new object[] { login, password, lastUpdate })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetHRDownloadUrl")]
        public string GetHRDownloadUrl() {
            return ((string)(this.Invoke("GetHRDownloadUrl", new object[0])[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetBase64Value")]
        public byte[] GetBase64Value(string tableName, string columnName, int uniqueID, int shopID) {
            return ((byte[])(this.Invoke("GetBase64Value", new object[] { tableName, columnName, uniqueID, shopID })[0]));
        }
    }

    public class ShopConfiguration {
        public int ShopID { get; set; }
        public byte[] CompressedDataSet { get; set; }
        public string[] GiftFiles { get; set; }
    }
}
