namespace ValnoRa.DiLand.WebReferences.RemoteServiceProxy {
    using System;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <remarks>Client of the remote (accounts, orders, stats) service: only the calls the programs make.</remarks>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "RemoteServiceSoap", Namespace = "http://tempuri.org/")]
    public class RemoteService : SoapHttpClientProtocol {

        public RemoteService() {
            this.Url = global::ValnoRa.DiLand.WebReferences.Properties.Settings.Default.ValnoRa_DiLand_WebReferences_RemoteServiceProxy_RemoteService;
        }

        [SoapDocumentMethod("http://tempuri.org/GetProductsByRetailer")]
        public string GetProductsByRetailer(AccountCredentials credentials) {
            return ((string)(this.Invoke("GetProductsByRetailer", new object[] { credentials })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetOrdersToDownload")]
        public GetOrdersToDownloadOutput GetOrdersToDownload(AccountCredentials credentials) {
            return ((GetOrdersToDownloadOutput)(this.Invoke("GetOrdersToDownload", new object[] { credentials })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/SetOrderDownloaded")]
        public void SetOrderDownloaded(AccountCredentials credentials, string id) {
            this.Invoke("SetOrderDownloaded", new object[] { credentials, id });
        }

        [SoapDocumentMethod("http://tempuri.org/GetWorkingOrders")]
        public string GetWorkingOrders(AccountCredentials credentials) {
            return ((string)(this.Invoke("GetWorkingOrders", new object[] { credentials })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/SetOrderProduced")]
        public void SetOrderProduced(AccountCredentials credentials, string id, string productionNote) {
            this.Invoke("SetOrderProduced", new object[] { credentials, id, productionNote });
        }

        [SoapDocumentMethod("http://tempuri.org/SetOrderShipped")]
        public void SetOrderShipped(AccountCredentials credentials, string id, string productionNote) {
            this.Invoke("SetOrderShipped", new object[] { credentials, id, productionNote });
        }

        [SoapDocumentMethod("http://tempuri.org/SetOrderIgnored")]
        public void SetOrderIgnored(AccountCredentials credentials, string id) {
            this.Invoke("SetOrderIgnored", new object[] { credentials, id });
        }

        [SoapDocumentMethod("http://tempuri.org/GetDownloadFileFromStorageUriPattern")]
        public string GetDownloadFileFromStorageUriPattern(string accountCode) {
            return ((string)(this.Invoke("GetDownloadFileFromStorageUriPattern", new object[] { accountCode })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/CanAccountManageRetailers")]
        public bool CanAccountManageRetailers(string accountCode) {
            return ((bool)(this.Invoke("CanAccountManageRetailers", new object[] { accountCode })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetAccountConfigurationContent")]
        public string GetAccountConfigurationContent(string accountCode, string configurationCode) {
            return ((string)(this.Invoke("GetAccountConfigurationContent", new object[] { accountCode, configurationCode })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/RegisterOrder")]
        public void RegisterOrder(RegisterOrderInput input) {
            this.Invoke("RegisterOrder", new object[] { input });
        }

        [SoapDocumentMethod("http://tempuri.org/GetUploadOrderFileUri")]
        public string GetUploadOrderFileUri() {
            return ((string)(this.Invoke("GetUploadOrderFileUri", new object[0])[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/OrderFileExists")]
        public bool OrderFileExists(string account, string order, string filename, string hash) {
            return ((bool)(this.Invoke("OrderFileExists", new object[] { account, order, filename, hash })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/ProtectOrderFile")]
        public void ProtectOrderFile(string account, string order, string filename) {
            this.Invoke("ProtectOrderFile", new object[] { account, order, filename });
        }

        [SoapDocumentMethod("http://tempuri.org/IsAccountCodeValid")]
        public bool IsAccountCodeValid(string accountCode) {
            return ((bool)(this.Invoke("IsAccountCodeValid", new object[] { accountCode })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetAccountAndCustomerInformation")]
        public AccountAndCustomerInformation GetAccountAndCustomerInformation(string accountCode, string userName, string password) {
            return ((AccountAndCustomerInformation)(this.Invoke("GetAccountAndCustomerInformation", new object[] { accountCode, userName, password })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/IsCustomerValid")]
        public bool IsCustomerValid(string accountCode, string userName, string password) {
            return ((bool)(this.Invoke("IsCustomerValid", new object[] { accountCode, userName, password })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/SendEmailForPasswordRecovery")]
        public bool SendEmailForPasswordRecovery(string userName) {
            return ((bool)(this.Invoke("SendEmailForPasswordRecovery", new object[] { userName })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/RegisterCustomer")]
        public string RegisterCustomer(RegisterCustomerInput input) {
            return ((string)(this.Invoke("RegisterCustomer", new object[] { input })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/RegisterPaymentTransaction")]
        public string RegisterPaymentTransaction(RegisterPaymentTransactionInput input) {
            return ((string)(this.Invoke("RegisterPaymentTransaction", new object[] { input })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/IsPaymentTransactionPaid")]
        public bool IsPaymentTransactionPaid(string paymentTransactionId) {
            return ((bool)(this.Invoke("IsPaymentTransactionPaid", new object[] { paymentTransactionId })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/GetPayPalAddress")]
        public string GetPayPalAddress(GetPayPalAddressInput input) {
            return ((string)(this.Invoke("GetPayPalAddress", new object[] { input })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/RegisterStats")]
        public void RegisterStats(string stats) {
            this.Invoke("RegisterStats", new object[] { stats });
        }

        [SoapDocumentMethod("http://tempuri.org/GetUpdatesExpirationDate")]
        public DateTime GetUpdatesExpirationDate(string stats) {
            return ((DateTime)(this.Invoke("GetUpdatesExpirationDate", new object[] { stats })[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/SendEmailForRenewal")]
        public void SendEmailForRenewal(string stats, string email) {
            this.Invoke("SendEmailForRenewal", new object[] { stats, email });
        }
    }

    public class AccountCredentials {
        public string Code { get; set; }
        public string RetailerCode { get; set; }
        public string Password { get; set; }
    }

    public class GetOrdersToDownloadOutput {
        public OrderToDownload[] Orders { get; set; }
    }

    public class OrderToDownload {
        public string Id { get; set; }
        public string Directory { get; set; }
        public OrderFileToDownload[] Files { get; set; }
    }

    public class OrderFileToDownload {
        public string Name { get; set; }
        public string Url { get; set; }
        public long Length { get; set; }
    }

    public class RegisterOrderInput {
        public string Account { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Directory { get; set; }
    }

    public class AccountAndCustomerInformation {
        public string CustomerReplicationId { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        public string CustomerPhone { get; set; }
        public string AccountDataSafetyUrl { get; set; }
        public string AccountTermsAndAgreementsUrl { get; set; }
        public bool SupportsPayPal { get; set; }
        public bool SupportsPayNl { get; set; }
        public decimal CashByDeliveryFee { get; set; }
    }

    public class RegisterCustomerInput {
        public string AccountCode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }

    public class RegisterPaymentTransactionInput {
        public decimal Amount { get; set; }
        public string Description { get; set; }
        public string CustomerReplicationId { get; set; }
        public string PaymentType { get; set; }
    }

    public class GetPayPalAddressInput {
        public decimal Amount { get; set; }
        public string PaymentTransactionId { get; set; }
        public string CustomerReplicationId { get; set; }
    }
}
