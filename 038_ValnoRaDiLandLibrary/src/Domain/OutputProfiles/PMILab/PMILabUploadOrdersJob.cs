/*
 * Sends transfer orders to the lab over the internet, in two passes per order. First,
 * UploadDirectory pushes every non-system file of each order subfolder to a storage service,
 * skipping any file already reported there with the same hash and checking each upload afterwards.
 * Then TransferOrder reads each subfolder's cXML.xml, registers the order and its lines with the
 * PMI service, posts the XML to the profile's server URL and reports each server status back
 * through ConfirmOrder. HttpForm upload progress is forwarded to ReportProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Libraries;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WebReferences.PMIServiceProxy;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PMILab
{
    public class PMILabUploadOrdersJob : MultiStepTransferOrdersJob
    {
        #region Constructors

        public PMILabUploadOrdersJob(ICollection<object> transferOrderKeys) : base(transferOrderKeys)
        {
        }

        #endregion


        #region Methods

        protected override TransferOrderMode GetTransferOrderMode()
        {
            return TransferOrderMode.Internet;
        }

        /// <summary>
        /// Files for all subfolders are uploaded first; registering and posting any subfolder
        /// begins only after every upload has been checked.
        /// </summary>
        protected override void TransferOrder(TransferOrder order)
        {
            var outputProfile = (PMILabOutputProfile) order.OutputProfile;

            Logger.Info("Upload contenuto directory");
            UploadDirectory(order.Directory);
            
            var proxies = ProxyManager.GetProxies();

            foreach (var ordDir in order.Directory.GetDirectories("*"))
            {
                var xmlFile = ordDir.GetChildFile("cXML.xml");
                var orderData = XDocument.Load(xmlFile.FullName);

               
                // payloadID is read back from the root element written by the envelope job. A
                // missing attribute gives an empty string, which is then used as the key for
                // RegisterOrder and ConfirmOrder.
                var payloadID =  XLinqUtils.GetAttributeValueOrDefault(orderData.Root, "payloadID", string.Empty);

                var order1 = new PMIOrderInfo
                                  {
                                      DeliverTo = StringUtils.OrDefault(outputProfile.AddressDeliverTo, ""),
                                      EndUserName = StringUtils.OrDefault( order.EndUserName,""),
                                      EndUserPhone = string.Empty,
                                      EndUserEmail = string.Empty,
                                      EnvelopeNumber = order.Number,
                                      ShopCode = StringUtils.OrDefault(outputProfile.ShopCode,"")
                                  };

                var orderLines = new List<PMIOrderLineInfo>();

                // Each ItemOut gives one line: SupplierPartID as code, the ItemDetail description,
                // and a quantity that defaults to 1. A missing ItemID or ItemDetail element throws
                // here, before the try block, so no ConfirmOrder is sent.
                foreach (var ordItem in orderData.Descendants("ItemOut"))
                {
                    orderLines.Add(new PMIOrderLineInfo()
                                       {
                                           Code = ordItem.Element("ItemID").Element("SupplierPartID").Value,
                                           Description =
                                               ordItem.Element("ItemDetail").Element("Description").Value,
                                           Quantity =
                                               XLinqUtils.GetAttributeValueOrDefault<int>(ordItem, "quantity", 1)
                                       });
                }

                order1.Lines = orderLines.ToArray();
                // Registration is keyed by payloadID and the folder name, and it happens before
                // anything is posted.
                proxies.PMIService.RegisterOrder(payloadID, ordDir.Name, order1);

                var finalMessage = string.Empty;
                try
                {
                    var client = new WebClient();
                    var uploadString = outputProfile.GetServerOrdersUrl();
                    // With no server URL (the upload-only test company) the order is registered
                    // but not posted, and the remaining folders go on.
                    if (uploadString == null)
                        continue;

                    Logger.Info("Invio cXML",LogParams.Add("Url", uploadString));
                    var responseString = client.UploadString(uploadString, xmlFile.ReadAllText());
                    Logger.Info(responseString);
                    var responseXml = XElement.Parse(responseString);
                    // Every Status element is handled. Code 200 confirms with an empty message.
                    // Any other code confirms with the status text and keeps the whole response,
                    // and when several statuses fail the last response kept is the one used. A
                    // missing code or text attribute, a non-numeric code or a non-XML response
                    // throws into the catch.
                    foreach (var status in responseXml.Descendants("Status"))
                    {
                        var code = int.Parse(status.Attribute("code").Value);
                        var text = status.Attribute("text").Value;
                        if (code == 200)
                        {
                            Logger.Info("Ordine accettato dal server");
                            proxies.PMIService.ConfirmOrder(payloadID, string.Empty);
                        }
                        else
                        {
                            Logger.Error("Risposta non valida da parte del server",
                                         LogParams.Add("Code", code).And("Text", text).And("Element",
                                                                                           status.ToString()));
                            finalMessage =  responseString;
                            proxies.PMIService.ConfirmOrder(payloadID, text);
                        }
                    }
                }
                catch (Exception e)
                {
                    proxies.PMIService.ConfirmOrder(payloadID, e.Message);                
                    throw;
                }
                // A rejected order ends the transfer with the server's response as the message,
                // and later folders are not processed.
                if (finalMessage.HasContent())
                {
                    throw new ApplicationException(finalMessage);
                }
            }
        }
        
        /// <summary>
        /// Uploads each non-system file under the order subfolders, using the subfolder name as the
        /// order key. A file is sent only when the service reports no file with that order, name
        /// and hash, and it is checked again afterwards; if it is still missing, the transfer
        /// fails. A rerun therefore skips files already stored unchanged.
        /// </summary>
        private void UploadDirectory(DirectoryInfoEx directory)
        {
            var proxies = ProxyManager.GetProxies();
            var uri = proxies.PMIService.GetUploadOrderFileUri();
            foreach (var ordDir in directory.GetDirectories("*"))
            {
                CheckStatus(true);
                foreach (var file in ordDir.GetFiles("*"))
                {
                    // Progress restarts at 0 for each file and reaches 100 after it, with HttpForm
                    // events filling in between.
                    ReportProgress(0, 100);
                    if (!file.IsSystem)
                    {
                        CheckStatus(true);
                        var hash = FileUtils.Hash(file.FullName);
                        var order = file.Parent.Name;
                        var fileName = file.Name;

                        if (!proxies.PMIService.FileExists(order, fileName, hash))
                        {
                            UploadFile(uri, file.FullName, order, fileName);

                            if (!proxies.PMIService.FileExists(order, fileName, hash))
                            {
                                throw new ApplicationException("File not sent correctly!");
                            }
                        }
                        ReportProgress(100, 100);
                    }
                }
            }
        }

        /// <summary>
        /// Posts the hash, order and filename fields together with the attached file.
        /// CheckStatus(true) is passed to Submit as a callback, and any response status other than
        /// 200 OK raises an exception.
        /// </summary>
        private void UploadFile(string uploadUri, string path, string order, string filename)
        {
            var form = new HttpForm(uploadUri);
            form.SubmitProgressPercentageChanged += this.WhenHttpFormSubmitProgressPercentageChanged;
            var hash = FileUtils.Hash(path);
            form.SetValue("hash", hash);
            form.SetValue("order", order);
            form.SetValue("filename", filename);
            form.AttachFile("file", path);
            using (var response = form.Submit(() => CheckStatus(true)))
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new ApplicationException("Risposta negativa da parte del servizio di storage durante il POST");
                }
            }


        }

        /// <summary>
        /// Reports the form's submit percentage as progress out of 100; sender must be the HttpForm
        /// this job subscribed to.
        /// </summary>
        private void WhenHttpFormSubmitProgressPercentageChanged(object sender, EventArgs e)
        {
            var httpForm = (HttpForm) sender;
            this.ReportProgress(httpForm.SubmitProgressPercentage, 100);
        }


        #endregion
    }
}
