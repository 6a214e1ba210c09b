/*
 * Refreshes each retailer's product catalogue from the remote service, then downloads pending
 * orders for every known account. OnExecute builds the account list from the settings account,
 * when it has a code, plus one account for each stored RetailerConfiguration. While building that
 * list it imports each retailer's products through ImportRetailerProducts. For each account it
 * then fetches the orders and downloads each order's files into a ".TMP" folder under the
 * incoming-orders directory, followed by any assets listed in Order.xml. It renames the folder to
 * ".COM" and marks the order as downloaded on the service, and IsInsideDirectory checks every
 * server-supplied file name before it is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Jobs;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WebReferences.RemoteServiceProxy;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Folder;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class DownloadOrdersJob : Job
    {
        public override bool CancellationSupported
        {
            get { return true; }
        }

        public override bool ProgressSupported
        {
            get { return true; }
        }

        protected override void OnExecute()
        {
            // This session only enumerates retailer configurations; each product import opens its
            // own UnitOfWork and reloads the configuration by key.
            Session session = new Session();
            var proxies = ProxyManager.GetProxies();
            var remoteService = proxies.RemoteService;

            var settings = Settings.GetSettings(null);
            var accounts = new List<AccountCredentials>();

            // The settings account carries no RetailerCode, unlike the accounts built from
            // retailer configurations below.
            if (StringUtils.HasContent(settings.SelvaLorAccountCode))
            {
                accounts.Add(new AccountCredentials
                {
                    Code = settings.SelvaLorAccountCode,
                    Password = settings.SelvaLorAccountPassword
                });
            }            

            var retailerConfigurations = new XPCollection<RetailerConfiguration>(session);
            foreach (var retailerConfiguration in retailerConfigurations)
            {
                var account = new AccountCredentials
                              	{
                                    Code = retailerConfiguration.AccountCode,
                                    RetailerCode = retailerConfiguration.RetailerCode,
                                    Password = retailerConfiguration.Password
                              	};
                accounts.Add(account);

                // The catalogue import runs outside the per-order try block, so a service or XML
                // failure here ends the job before any order is downloaded.
                var productsXml = remoteService.GetProductsByRetailer(account);
                ImportRetailerProducts(retailerConfiguration.Oid, XElement.Parse(productsXml));
            }

            foreach (var account in accounts)
            {
                var response = remoteService.GetOrdersToDownload(account);

                // The total covers all orders of the current account only, so percentages restart
                // for each account; when it is 0, progressByReadBytes stays false and the division
                // at the progress step never runs.
                long totalBytes = response.Orders.Sum(order => order.Files.Sum(file => file.Length));
                long readBytes = 0;
                bool progressByReadBytes = totalBytes > 0;

                foreach (var order in response.Orders)
                {
                    // Cancellation is checked per order, per file and inside each download
                    // callback, so a cancel takes effect even in the middle of a large transfer.
                    CheckStatus(true);    // Check cancellation

                    // Each order is isolated: any exception is logged and the loop moves on,
                    // leaving the folder with its ".TMP" name and the order unmarked on the
                    // service, so a later run retries it.
                    try
                    {
                        Logger.Info("Order", LogParams.Add("Id", order.Id).And("Directory", order.Directory));

                        // Both names come from the same purged directory name, and ChangeExtension
                        // replaces any existing extension; ".TMP" marks an order still downloading
                        // and ".COM" a complete one.
                        string tmpName = System.IO.Path.ChangeExtension(StringUtils.Purge(order.Directory, '_'), ".TMP");
                        string comName = System.IO.Path.ChangeExtension(StringUtils.Purge(order.Directory, '_'), ".COM");
                        var orderDir = DiLandRepository.Current.IncomingOrdersDirectory.GetChildDirectory(tmpName);

                        foreach (var file in order.Files)
                        {
                            CheckStatus(true);    // Check cancellation

                            var destinationFile = orderDir.GetChildFile(file.Name);
                            // Names such as "..\x" resolve outside orderDir and are rejected,
                            // which fails the whole order.
                            if (!IsInsideDirectory(orderDir, destinationFile))
                                throw new InvalidOperationException("Order file name outside order directory: " + file.Name);
                            // Files already present are skipped, so a retried order resumes where
                            // it stopped. Only finished files can exist here, because each
                            // download goes to a temporary file that is moved into place
                            // afterwards.
                            if (!destinationFile.Exists)
                            {
                                var temporaryFile = destinationFile.GetTemporary(true);
                                NetUtils.DownloadFile(file.Url, temporaryFile.FullName, delegate (long thisFileReadBytes, long thisFileTotalBytes, int thisFileProgressPercent) {
                                    CheckStatus(true);    // Check cancellation

                                    if (progressByReadBytes)
                                    {
                                        // Overall percent adds this file's progress to the
                                        // declared lengths of earlier files: with readBytes 300,
                                        // 200 bytes of this file read and totalBytes 1000,
                                        // (300+200)*100/1000 = 50.
                                        long totalProgressValue = readBytes + thisFileReadBytes;
                                        int progressPercent = Convert.ToInt32(totalProgressValue * 100 / totalBytes);
                                        ReportProgress(progressPercent, 100);
                                    }
                                });
                                temporaryFile.MoveTo(destinationFile.FullName, true);
                            }

                            // The declared length is added even for skipped files, so the running
                            // total stays consistent with totalBytes.
                            readBytes += file.Length;
                        }

                        // Order.xml is read only after all listed files are on disk, so when the
                        // order ships one it has already been downloaded here.
                        var orderFile = orderDir.GetChildFile("Order.xml");
                        if (orderFile.Exists)
                        {
                            var orderXml = XElement.Load(orderFile.FullName);
                            // Assets go into a directory shared by all orders and are named by
                            // their Hash attribute, so an asset already fetched for an earlier
                            // order is not downloaded again.
                            var assets = orderXml.Element("Assets");
                            if (assets != null)
                                foreach (var asset in assets.Elements())
                                {
                                    // Scarica asset
                                    string hash = (string)asset.Attribute("Hash");
                                    string url = (string)asset.Attribute("Url");

                                    var assetFile = DiLandRepository.Current.RetailerAssetsDirectory.GetChildFile(hash);
                                    if (!IsInsideDirectory(DiLandRepository.Current.RetailerAssetsDirectory, assetFile))
                                        throw new InvalidOperationException("Asset name outside assets directory: " + hash);
                                    if (!assetFile.Exists)
                                    {
                                        var assetTemporaryFile = assetFile.GetTemporary(true);
                                        // Asset downloads report no progress; the callback only
                                        // lets cancellation interrupt them.
                                        NetUtils.DownloadFile(url, assetTemporaryFile.FullName, delegate(long thisFileReadBytes, long thisFileTotalBytes, int thisFileProgressPercent)
                                        {
                                            CheckStatus(true);    // Check cancellation
                                        });

                                        assetTemporaryFile.MoveTo(assetFile.FullName, true);
                                    }
                                }
                        }

                        // The rename happens only after every file and asset is in place. The
                        // service is told afterwards, so if the rename throws, the order stays
                        // pending on the server.
                        orderDir.Rename(comName);
                        remoteService.SetOrderDownloaded(account, order.Id);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath, which resolves ".." segments. The base gets
        /// exactly one trailing separator, so "C:\Orders" does not accept "C:\Orders2\a.jpg", and
        /// the prefix comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(DirectoryInfoEx directory, FileInfoEx file)
        {
            string basePath = System.IO.Path.GetFullPath(directory.FullName).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string filePath = System.IO.Path.GetFullPath(file.FullName);
            return filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Upserts one retailer's products inside a single UnitOfWork, matching each one by
        /// RetailerServerProductReplicationId. Every change, including pages, channels and a new
        /// "Web" profile, is committed together at the end, so an exception discards the whole
        /// retailer's import; image files already downloaded or deleted are not rolled back.
        /// </summary>
        private void ImportRetailerProducts(object retailerConfigurationId, XElement data)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var retailerConfiguration = unitOfWork.GetObjectByKey<RetailerConfiguration>(retailerConfigurationId);
                var serverRetailerReplicationId = (string)data.Attribute("RetailerReplicationId");
                retailerConfiguration.RetailerServerReplicationId = serverRetailerReplicationId;

                var defaultOutputProfileName = "Web";
                var outputProfiles = DomainHelper.GetOutputProfiles(unitOfWork);
                var defaultOutputProfile = outputProfiles.OfType<FolderOutputProfile>().FirstOrDefault(x => string.Equals(x.Name, defaultOutputProfileName, StringComparison.OrdinalIgnoreCase));
                // The "Web" folder profile is the fallback for channel assignment below; when none
                // exists one is created and saved at commit.
                if (defaultOutputProfile == null)
                {
                    defaultOutputProfile = new FolderOutputProfile(unitOfWork)
                                           {
                                               Name = defaultOutputProfileName
                                           };
                }

                foreach (var xmlProduct in data.Elements("Product"))
                {
                    // An explicit bool cast of a missing attribute throws. Tombstoned products are
                    // skipped, not deleted locally.
                    bool isTombstone = (bool)xmlProduct.Attribute("IsTombstone");
                    if (isTombstone) continue;

                    string productName = (string)xmlProduct.Attribute("Name");
                    string replicationId = (string)xmlProduct.Attribute("ReplicationId");

                    var productData = XElement.Parse(xmlProduct.Attribute("ProductData").Value);
                    // The root element name inside ProductData decides the kind: "ItemProduct"
                    // becomes a RetailerItemProduct, anything else a RetailerProduct.
                    bool isItem = productData.Name.LocalName == "ItemProduct";

                    if (isItem)
                    {
                        // Item products get only name, replication id, IsImporting and Visible;
                        // they are not linked to the retailer configuration and get no pages or
                        // channel.
                        var item = unitOfWork.FindObject<RetailerItemProduct>(CriteriaOperator.Parse("RetailerServerProductReplicationId = ?", replicationId));

                        //Se non esiste su IS lo creo
                        if (item == null)
                        {
                            item = new RetailerItemProduct(unitOfWork);
                        }

                        //Setto le proprietà
                        item.IsImporting = true;
                        item.RetailerServerProductReplicationId = replicationId;
                        item.Name = productName;
                        item.Visible = false;                        
                    }
                    else
                    {

                        var retailerProduct = unitOfWork.FindObject<RetailerProduct>(CriteriaOperator.Parse("RetailerServerProductReplicationId = ?", replicationId));

                        //Se non esiste su IS lo creo
                        if (retailerProduct == null)
                        {
                            retailerProduct = new RetailerProduct(unitOfWork);    
                        }

                        //Setto le proprietà
                        retailerProduct.IsImporting = true;
                        retailerProduct.RetailerServerProductReplicationId = replicationId;
                        retailerProduct.Name = productName;
                        retailerProduct.RetailerConfiguration = retailerConfiguration;
                        retailerProduct.Visible = false;
                        // StorageData is cleared first, so a product sent without the attribute
                        // ends with null storage and loses all its pages through the detached-page
                        // step below.
                        retailerProduct.StorageData = null;

                        var channelData = XElement.Parse(xmlProduct.Attribute("ChannelData").Value);

                        // This snapshot of existing pages is compared with the pages rebuilt below
                        // to find those the server no longer lists.
                        List<MultiPageGiftProductPage> currentPages = retailerProduct.MultiPageGiftProductPages.ToList();
                        List<MultiPageGiftProductPage> collectedPages = new List<MultiPageGiftProductPage>();

                        //Dati del prodotto/regali multipagina
                        if (xmlProduct.Attribute("StorageData") != null)
                        {
                            retailerProduct.StorageData = xmlProduct.Attribute("StorageData").Value;                            

                            if (StringUtils.HasContent(retailerProduct.StorageData))
                            {
                                //Accedo al proxy e scarico le stampe (composedImage) per i vari post-scatti
                                var proxies = ProxyManager.GetProxies();
                                var remoteService = proxies.RemoteService;

                                var storageData = XElement.Parse(retailerProduct.StorageData);

                                // Pages are ordered by numeric Id, so "10" comes after "2"; a
                                // non-numeric or missing Id throws.
                                foreach (var productPage in storageData.Elements("PostCompose").OrderBy(x => int.Parse(x.Attribute("Id").Value)))
                                {
                                    string pageNumber = productPage.Attribute("Id").Value;
                                    string printImage = productPage.Attribute("File").Value;

                                    var logo = DiLandRepository.Current.ImagesDirectory.GetChildFile(printImage);
                                    if (!IsInsideDirectory(DiLandRepository.Current.ImagesDirectory, logo))
                                        throw new InvalidOperationException("Print image name outside images directory: " + printImage);
                                    // Print images are shared by file name, so one already in the
                                    // images directory is not fetched again.
                                    if (!logo.Exists)
                                    {
                                        //leggo i dati del retailer associato all'account che ho scaricato la configurazione
                                        String url = remoteService.GetDownloadFileFromStorageUriPattern(retailerConfiguration.AccountCode);
                                        // The service returns a format pattern whose {0} is filled
                                        // with the image file name, and "&web=0" is appended to
                                        // the query.
                                        String fileUrl = String.Format(url, printImage) + "&web=0";
                                        
                                        // Downloaded to a temporary file that is moved into place
                                        // afterwards.
                                        var logoTemporaryFile = logo.GetTemporary(true);
                                        NetUtils.DownloadFile(fileUrl, logoTemporaryFile.FullName, delegate(long thisFileReadBytes, long thisFileTotalBytes, int thisFileProgressPercent) { });
                                        logoTemporaryFile.MoveTo(logo.FullName, true);
                                    }

                                    int p = int.Parse(pageNumber);
                                    // An existing page with the same number is reused and updated;
                                    // only unseen numbers create new pages.
                                    var page = retailerProduct.MultiPageGiftProductPages.FirstOrDefault(x => x.Page == p);
                                    if (page == null)
                                    {
                                        page = new MultiPageGiftProductPage(unitOfWork);
                                    }

                                    page.Page = p;
                                    page.PrintImage = printImage;
                                    page.Product = retailerProduct;

                                    collectedPages.Add(page);
                                }
                            }
                        }

                        // Pages present before but missing from this import are deleted along with
                        // their image files: local pages 1, 2, 3 and server pages 1, 2 remove page
                        // 3. A file is deleted only when its path resolves inside the images
                        // directory.
                        var detachedPages = currentPages.Except(collectedPages).ToList();
                        unitOfWork.Delete(detachedPages);

                        foreach (var detachedPage in detachedPages)
                        {
                            var printImage = DiLandRepository.Current.ImagesDirectory.GetChildFile(detachedPage.PrintImage);
                            if (IsInsideDirectory(DiLandRepository.Current.ImagesDirectory, printImage))
                                printImage.SafeDelete();
                        }

                        // Profilo di output
                        if (retailerProduct.DefaultOutputProfileChannel == null)
                        {
                            string originalOutputProfileType = (string)channelData.Attribute("OriginalOutputProfileType");
                            string originalOutputProfileChannelName = (string)channelData.Attribute("OriginalOutputProfileChannelName");
                            var repOutputProfile = outputProfiles.FirstOrDefault(x => string.Equals(x.GetType().Name, originalOutputProfileType, StringComparison.OrdinalIgnoreCase)) ?? defaultOutputProfile;

                            string channelName = (string)channelData.Attribute("Name");
                            var repOutputProfileChannel = repOutputProfile.Channels.FirstOrDefault(x => string.Equals(x.Name, originalOutputProfileChannelName, StringComparison.OrdinalIgnoreCase));
                            if (repOutputProfileChannel == null)
                            {
                                repOutputProfileChannel = new FolderOutputProfileChannel(unitOfWork)
                                {
                                    Name = channelName
                                };
                                repOutputProfileChannel.RetailerServerProductReplicationId = replicationId;
                                defaultOutputProfile.Channels.Add(repOutputProfileChannel);
                            }
                            retailerProduct.DefaultOutputProfileChannel = repOutputProfileChannel;
                        }

                        /*Setto dimesioni e modalità di modifica per il canale che contiene il prodotto*/
                        if (retailerProduct.DefaultOutputProfileChannel.RetailerServerProductReplicationId == replicationId)
                        {
                            var outputProfileChannel = retailerProduct.DefaultOutputProfileChannel;
                            outputProfileChannel.MinWidth = (double)channelData.Attribute("MinWidth");
                            outputProfileChannel.MaxWidth = (double)channelData.Attribute("MaxWidth");
                            outputProfileChannel.MinHeight = (double)channelData.Attribute("MinHeight");
                            outputProfileChannel.MaxHeight = (double)channelData.Attribute("MaxHeight");
                            outputProfileChannel.IsVariable = (bool)channelData.Attribute("IsVariable");
                        }


                    }

                }

                // This single commit saves every product, page, channel and profile change for
                // this retailer.
                unitOfWork.CommitChanges();
            
            }

        }
    }
}
