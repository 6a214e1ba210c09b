/*
 * Wraps calls to the kiosk configuration services. Two factory methods build SOAP clients for the
 * main and storage endpoints over one shared HTTP binding setup. IsValidUser sends the login
 * fields through a new main client on each call. UploadFile posts a file together with its hash as
 * a multipart form, and no state is kept between calls.
 */
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Libraries;
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace ValnoRa.DiLand.Library.Utils
{
    public static class DiLandWebServiceUtils
    {
        /// <summary>
        /// Endpoint presente dentro il file manager
        /// </summary>
        public const string UploadFileEndPoint = "http://kiosk-server.example/kioskconfig/AddFile.ashx";

        #region Methods

        /// <summary>
        /// Every client gets a 30-second timeout for open, send, receive and close through
        /// GetDefaultBinding.
        /// </summary>
        public static ValnoRaDiLandKioskConfig.WSSoapClient GetServiceClient()
        {
            return new ValnoRaDiLandKioskConfig.WSSoapClient
                (
                    GetDefaultBinding(TimeSpan.FromSeconds(30)),
                    new EndpointAddress("http://kiosk-server.example/kioskconfig/ws.asmx")
                );
        }

        public static ValnoRaDiLandKioskConfigStorage.StorageSoapClient GetStorageServiceClient()
        {
            return new ValnoRaDiLandKioskConfigStorage.StorageSoapClient
                (
                    GetDefaultBinding(TimeSpan.FromSeconds(30)),
                    new EndpointAddress("http://kiosk-server.example/kioskconfig/storage.asmx")
                );
        }

        /// <summary>
        /// Richiede la validità di uno USER
        /// </summary>
        /// <param name="loginInfo"></param>
        /// <returns></returns>
        public static bool IsValidUser(KioskConfigServiceLoginInfo loginInfo)
        {
            ValnoRaDiLandKioskConfig.WSSoapClient client = GetServiceClient();

            // The four login fields travel as the single string built by Props.ToString, which is
            // the only argument the service's IsValidUser takes.
            Props p = new Props();
            p.SetProperty("Username", loginInfo.Username);
            p.SetProperty("Password", loginInfo.Password);
            p.SetProperty("Software", loginInfo.Software);
            p.SetProperty("CustomerKey", loginInfo.CustomerKey);

            return client.IsValidUser(p.ToString());
        }

        /// <summary>
        /// Uploads a selected file with a specific hash
        /// </summary>
        /// <param name="fileFullName"></param>
        /// <param name="hash"></param>
        public static void UploadFile(string fileFullName, string hash)
        {
            HttpForm form = new HttpForm
                (
                    UploadFileEndPoint
                );
            form.SetValue("hash", hash);
            form.AttachFile("file1", fileFullName);

            // The using block disposes the response whatever the outcome. Any status other than
            // 200 OK becomes an ApplicationException, so callers learn of a failed upload only
            // through that exception.
            using (HttpWebResponse resp = form.Submit(null))
            {
                if (resp.StatusCode != HttpStatusCode.OK)
                {
                    throw new ApplicationException("Risposta negativa da parte del servizio di storage durante il POST");
                }
            }
        }

        /// <summary>
        /// Genera il protocollo di base per il servizio WCF (via HTTP)
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private static BasicHttpBinding GetDefaultBinding(TimeSpan timeout)
        {
            int MAX_INT = int.MaxValue;
            BasicHttpBinding binding = new BasicHttpBinding();
            // All four timeouts take the same value, so any single phase that runs longer than
            // that span fails the call.
            binding.ReceiveTimeout = timeout;
            binding.OpenTimeout = timeout;
            binding.SendTimeout = timeout;
            binding.CloseTimeout = timeout;

            // The buffer, message and reader quotas are raised to int.MaxValue so large SOAP
            // payloads are not rejected by the default limits. MaxDepth still caps XML nesting at
            // 32 levels.
            binding.MaxBufferSize = MAX_INT;
            binding.MaxBufferPoolSize = MAX_INT;
            binding.MaxReceivedMessageSize = MAX_INT;

            binding.ReaderQuotas = new XmlDictionaryReaderQuotas { MaxDepth = 32, MaxStringContentLength = MAX_INT, MaxArrayLength = MAX_INT, MaxBytesPerRead = MAX_INT, MaxNameTableCharCount = MAX_INT };

            return binding;
        }

        #endregion
    }
}
