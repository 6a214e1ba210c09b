namespace ValnoRa.DiLand.WebReferences.QualanexWholesaleLabProxy {
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <remarks>Client of the wholesale lab service: only the calls the programs make.</remarks>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "QualanexWholesaleLabServiceSoap", Namespace = "http://tempuri.org/")]
    public class QualanexWholesaleLabService : SoapHttpClientProtocol {

        public QualanexWholesaleLabService() {
            this.Url = global::ValnoRa.DiLand.WebReferences.Properties.Settings.Default.ValnoRa_DiLand_WebReferences_QualanexWholesaleLabProxy_QualanexWholesaleLabService;
        }

        [SoapDocumentMethod("http://tempuri.org/GetShopDetails")]
        public string GetShopDetails(string shopCode) {
            return ((string)(this.Invoke("GetShopDetails", new object[] { shopCode })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetUploadOrderFileUri")]
        public string GetUploadOrderFileUri() {
            return ((string)(this.Invoke("GetUploadOrderFileUri", new object[0])[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/FileExists")]
        public bool FileExists(string directory, string filename, string hash) {
            return ((bool)(this.Invoke("FileExists", new object[] { directory, filename, hash })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/RegisterOrder")]
        public void RegisterOrder(SLOrderInfo order) {
            this.Invoke("RegisterOrder", new object[] { order });
        }
    }

    public class SLOrderInfo {
        public string Directory { get; set; }
        public string LabCode { get; set; }
        public string ShopCode { get; set; }
        public string Number { get; set; }
        public string EndUserName { get; set; }
        public string EndUserPhone { get; set; }
        public string EndUserEmail { get; set; }
        public decimal ShippingFee { get; set; }
        public decimal ServiceFee { get; set; }
        public decimal InvoicePrice { get; set; }
        public decimal Price { get; set; }
        public DateTime OrderDate { get; set; }
        public SLOrderLineInfo[] Lines { get; set; }
    }

    public class SLOrderLineInfo {
        public string Code { get; set; }
        public string Description { get; set; }
        public int Quantity { get; set; }
        public decimal FixFee { get; set; }
        public int Pages { get; set; }
        public string PaperType { get; set; }
        public decimal Price { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TaxRate { get; set; }
        public decimal TaxAmountTotal { get; set; }
    }
}
