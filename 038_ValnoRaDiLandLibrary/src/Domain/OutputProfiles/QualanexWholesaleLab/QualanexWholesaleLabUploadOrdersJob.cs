/*
 * Registers a transfer order with the wholesale lab web service in two phases: it first uploads
 * the order folder's files, then sends one order registration per product folder. TransferOrder
 * calls UploadDirectory, which asks the service for an upload URI once and posts each missing file
 * through UploadFile. The service's FileExists check, keyed on folder name, file name and content
 * hash, decides whether a file is sent. The same check confirms afterwards that the upload
 * arrived. Registration only starts after every file of every product folder has been uploaded and
 * verified, so a registered order never points at absent files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WebReferences;
using System.IO;
using ValnoRa.Base.Libraries;
using System.Xml.Linq;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WebReferences.QualanexWholesaleLabProxy;
using DevExpress.Xpo;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.QualanexWholesaleLab {
    public class QualanexWholesaleLabUploadOrdersJob : MultiStepTransferOrdersJob {

        public QualanexWholesaleLabUploadOrdersJob(ICollection<Object> transferOrderKeys)
            : base(transferOrderKeys) {}

        protected override TransferOrderMode GetTransferOrderMode() {
            return TransferOrderMode.Internet;
        }


        /// <summary>
        /// The order's output profile must be the lab profile, or the cast throws; it supplies the
        /// shop code, and OrderInfo.xml in the order folder supplies everything else.
        /// </summary>
        protected override void TransferOrder(TransferOrder order)
        {
            // Risorse
            Proxies proxies = ProxyManager.GetProxies();
            QualanexWholesaleLabOutputProfile profile = (QualanexWholesaleLabOutputProfile)order.OutputProfile;

            // Carico il contenuto della directory
            Logger.Info("Upload contenuto directory");
            // Uploading comes first because any failed or unconfirmed file throws here, which
            // stops the order before any RegisterOrder call.
            UploadDirectory(order.Directory);

            // LabCode is the only attribute read without a default, so OrderInfo.xml must carry
            // it; every other header attribute falls back to an empty string or zero.
            XElement orderInfo = XElement.Load(order.Directory.GetChildFile("OrderInfo.xml").FullName);

            // Each immediate subfolder of the order folder becomes its own registration, with its
            // name as Directory and the same header values; an order with no subfolders registers
            // nothing.
            foreach (DirectoryInfoEx productDir in order.Directory.GetDirectories("*"))
            {
                // Creo la richiesta
                SLOrderInfo slInfo = new SLOrderInfo()
                {
                    Directory = productDir.Name
                    , LabCode = orderInfo.Attribute("LabCode").Value
                    , ShopCode = profile.ShopCode
                    , Number = order.Number
                    , EndUserName = XLinqUtils.GetAttributeValueOrDefault(orderInfo, "EndUserName", String.Empty)
                    , EndUserPhone = XLinqUtils.GetAttributeValueOrDefault(orderInfo, "EndUserPhone", String.Empty)
                    , EndUserEmail = XLinqUtils.GetAttributeValueOrDefault(orderInfo, "EndUserEmail", String.Empty)
                    , ShippingFee = XLinqUtils.GetAttributeValueOrDefault<decimal>(orderInfo, "ShippingFee", 0)
                    , ServiceFee = XLinqUtils.GetAttributeValueOrDefault<decimal>(orderInfo, "ServiceFee", 0)
                    , InvoicePrice = XLinqUtils.GetAttributeValueOrDefault<decimal>(orderInfo, "InvoicePrice", 0)
                    , Price = XLinqUtils.GetAttributeValueOrDefault<decimal>(orderInfo, "Price", 0)
                    , OrderDate = order.CreatedOn
                };

                // Righe dell'ordine
                List<SLOrderLineInfo> lines = new List<SLOrderLineInfo>();
                // Descendants scans the whole OrderInfo.xml, so every registration carries all
                // Line elements, not only those of its own product folder.
                foreach (XElement line in orderInfo.Descendants("Line"))
                {
                    // A missing Quantity counts as 1 and missing amounts as 0, so a bare Line
                    // element still yields one line at zero price.
                    lines.Add(new SLOrderLineInfo()
                    {
                        Code = XLinqUtils.GetAttributeValueOrDefault(line, "Code", string.Empty)
                        , Description = XLinqUtils.GetAttributeValueOrDefault(line, "Description", string.Empty)
                        , Quantity = XLinqUtils.GetAttributeValueOrDefault<int>(line, "Quantity", 1)
                        , FixFee = XLinqUtils.GetAttributeValueOrDefault<decimal>(line, "FixFee", 0)
                        , Pages = XLinqUtils.GetAttributeValueOrDefault<int>(line, "Pages", 0)
                        , PaperType = XLinqUtils.GetAttributeValueOrDefault<string>(line, "PaperType", string.Empty)
                        , Price = XLinqUtils.GetAttributeValueOrDefault<decimal>(line, "Price", 0)
                        , UnitPrice = XLinqUtils.GetAttributeValueOrDefault<decimal>(line, "UnitPrice", 0)
                        , TaxRate = XLinqUtils.GetAttributeValueOrDefault<decimal>(line, "TaxRate", 0)
                        , TaxAmountTotal = XLinqUtils.GetAttributeValueOrDefault<decimal>(line, "TaxAmountTotal", 0)
                    });
                }
                slInfo.Lines = lines.ToArray();

                // Ed invio la richiesta
                proxies.QualanexWholesaleLabService.RegisterOrder(slInfo);
            }
        }


        /// <summary>
        /// Only files inside the product subfolders are uploaded; files lying directly in the order
        /// folder, such as OrderInfo.xml, are not sent.
        /// </summary>
        private void UploadDirectory(DirectoryInfoEx directory)
        {
            Proxies proxies = ProxyManager.GetProxies();
            string uploadUri = proxies.QualanexWholesaleLabService.GetUploadOrderFileUri();

            // Per ogni prodotto dell'ordine
            foreach (DirectoryInfoEx directoryProdotto in directory.GetDirectories("*"))
            {
                CheckStatus(true);

                foreach (FileInfoEx file in directoryProdotto.GetFiles("*"))
                {
                    // Progress restarts at 0 for each file, so the reported percentage covers the
                    // current file, not the whole order.
                    ReportProgress(0, 100);
                    if (file.IsSystem) continue;
                    CheckStatus(true);

                    // The content hash lets the service tell an identical file from a changed one
                    // with the same name, so rerunning the job resends only missing or changed
                    // files.
                    string hash = FileUtils.Hash(file.FullName);
                    // The parent folder name is the product folder's name, matching the Directory
                    // later sent in SLOrderInfo.
                    string Directory = file.Parent.Name;
                    string filename = file.Name;

                    if (!proxies.QualanexWholesaleLabService.FileExists(Directory, filename, hash))
                    {
                        UploadFile(uploadUri, file.FullName, Directory, filename);

                        // A second check after the POST confirms the service now holds a file with
                        // this hash; a 200 reply alone is not taken as proof.
                        if (!proxies.QualanexWholesaleLabService.FileExists(Directory, filename, hash))
                            throw new ApplicationException("File not sent correctly!");
                    }

                    ReportProgress(100, 100);
                }
            }

        }

        /// <summary>
        /// The parameter named order receives the product folder name, which is posted as the
        /// "order" form field next to the file name and its hash.
        /// </summary>
        private void UploadFile(String uploadUri, String path, String order, String filename)
        {
            HttpForm form = new HttpForm(uploadUri);
            form.SubmitProgressPercentageChanged += WhenHttpFormSubmitProgressPercentageChanged;
            String hash = ValnoRa.Base.IO.FileUtils.Hash(path);
            form.SetValue("hash", hash);
            form.SetValue("order", order);
            form.SetValue("filename", filename);
            form.AttachFile("file", path);

            // CheckStatus is passed as a callback, so Submit can run it during the upload as well
            // as between files.
            HttpWebResponse response = form.Submit(() => CheckStatus(true));
            // The status is read first, then the response is closed before the check, which
            // frees the connection even when throwing.
            HttpStatusCode statusCode = response.StatusCode;
            response.Close();

            if (statusCode != HttpStatusCode.OK)
                throw new ApplicationException("Risposta negativa da parte del servizio di storage durante il POST");
        }


        /// <summary>
        /// Forwards the form's upload percentage as job progress; it is only attached to forms
        /// built in UploadFile, so the sender is always an HttpForm.
        /// </summary>
        private void WhenHttpFormSubmitProgressPercentageChanged(Object sender, EventArgs e)
        {
            HttpForm form = (HttpForm)sender;
            ReportProgress(form.SubmitProgressPercentage, 100);
        }




    }
}
