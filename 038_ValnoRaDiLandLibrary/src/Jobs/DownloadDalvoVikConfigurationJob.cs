/*
 * Downloads a shop configuration from the DiLife web service, stores its decompressed payload as
 * Lanrenex.xml and reads it into a DataSet. It then downloads gift files and per-row images into
 * the DalvoVik directory, reporting progress for each item. Last comes Import, which turns visible
 * depth-5 workflows into products with output channels and prices. It then rebuilds the category
 * tree from the workflow hierarchy. Objects created this way carry the LANRENEX library tag, so
 * each run first deletes the tagged presentation items and then recreates them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Folder;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.WebReferences.DiLifeServiceProxy;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Downloads the shop configuration, writes it as Lanrenex.xml, fetches gift files and base64
    /// images, then imports products, prices and the category tree.
    /// </summary>
    public class DownloadDalvoVikConfigurationJob : Job
    {
        /// <summary>
        /// Library tag stamped on products and category folders created here; the cleanup loops
        /// delete presentation items by matching this value, so untagged items are left alone.
        /// </summary>
        private static class Consts
        {
            public const string ProductLibrary = "LANRENEX";
        }

        /// <summary>
        /// Comma-separated article filter read by VerifyWizardByArticles; null or empty accepts
        /// every known wizard.
        /// </summary>
        private readonly string articles;
        /// <summary>
        /// Credentials passed unchanged to GetShopConfiguration.
        /// </summary>
        private readonly string login;
        private readonly string password;

        /// <summary>
        /// Only stores the arguments; nothing is contacted until OnExecute runs.
        /// </summary>
        public DownloadDalvoVikConfigurationJob(string login, string password, string articles = null)
        {
            this.login = login;
            this.password = password;
            this.articles = articles;
        }

        /// <summary>
        /// Both flags are true: OnExecute reports progress for gift files and for images, and calls
        /// CheckStatus once per gift file and once per data row.
        /// </summary>
        public override bool CancellationSupported
        {
            get
            {
                return true;
            }
        }

        public override bool ProgressSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Rebuilds the category tree from Lanrenex.xml in its own unit of work. Errors are logged and
        /// swallowed, so a failed rebuild leaves the tree unchanged and the caller is not told.
        /// </summary>
        public void RegenerateProductCategories()
        {
            try
            {
                using (UnitOfWork uow = new UnitOfWork())
                {
                    DirectoryInfoEx dir = DiLandRepository.Current.DalvoVikDirectory;
                    // Lanrenex.xml is written by OnExecute, so without a prior download there is
                    // nothing to rebuild from.
                    FileInfoEx file = dir.GetChildFile("Lanrenex.xml");

                    if (!file.Exists)
                    {
                        this.Logger.Info("Nessun file Lanrenex.xml => esce");
                        return;
                    }

                    Settings settings = Settings.GetSettings(uow);
                    DalvoVikReader lifeReader = DiLandRepository.Current.DalvoVik;
                    // Workflow list that seeds the recursive build in AddCategoryChildren.
                    List<LanrenexWorkflow> workflows = lifeReader.GetWorkflows(0);

                    // rimuovo tutti i prodotti che hanno precedentemente creato la struttura delle categorie
                    foreach (PresentationItem presentationItem in settings.DefaultProductPresentationCategory.GetAllChildrenByType<PresentationItem>(false))
                    {
                        // Only tagged items are removed, so folders and links created by hand
                        // under the default category survive the rebuild.
                        if (presentationItem.ProductLibrary == Consts.ProductLibrary)
                            presentationItem.Delete();
                    }

                    AddCategoryChildren(uow, lifeReader, settings.DefaultProductPresentationCategory, workflows.ToList());

                    uow.CommitChanges();
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Fails at once without a connection. After that, steps run in a fixed order: config
        /// download, write and parse Lanrenex.xml, gift files, images, then Import. Import
        /// therefore always works on the file just written.
        /// </summary>
        protected override void OnExecute()
        {
            if (!NetUtils.CheckForInternetConnection())
                throw new ApplicationException("Connessione a Internet non presente!");

            DiLifeService proxy = ProxyManager.GetProxies().DiLifeService;
            // A null configuration ends the job without touching the existing Lanrenex.xml or the
            // catalogue.
            ShopConfiguration shopConfiguration = proxy.GetShopConfiguration(this.login, this.password, DateTime.MinValue);

            if (shopConfiguration == null)
                return;

            DirectoryInfoEx dir = DiLandRepository.Current.DalvoVikDirectory;

            // The payload is GZip-compressed UTF-8 text and is stored as Lanrenex.xml; the DataSet
            // below reads it back from that file.
            string json = Unzip(shopConfiguration.CompressedDataSet);
            FileInfoEx file = dir.GetChildFile("Lanrenex.xml");
            File.WriteAllText(file.FullName, json);

            // aggiungiamo tutte le informazioni come le immagini predefinite dei formati di stampa
            // sia quelle bas64 che quelle inviate come nomi di file
            DataSet dataSet = new DataSet();
            // Each table named in GetBase64Details becomes a DataTable whose listed columns hold
            // image checksums used below.
            dataSet.ReadXml(file.FullName);

            // DOWNLOAD IMAGES
            string hrDownloadUrl = proxy.GetHRDownloadUrl();

            // One-based count for progress; the total is the number of gift file names, including
            // names that are skipped.
            int currentFile = 0;

            foreach (string giftFile in shopConfiguration.GiftFiles)
            {
                this.CheckStatus();

                FileInfoEx giftDestinationFile = dir.GetChildFile(giftFile);

                // Names that resolve outside the directory are logged and not downloaded. For
                // example, with the directory at C:\data, the name "..\x.png" resolves to
                // C:\x.png, which lacks the "C:\data\" prefix.
                if (IsInsideDirectory(dir, giftDestinationFile))
                {
                    // With the name "mug.png" and shop 7, this gives "<hr
                    // url>?type=giftfile&name=mug.png&shopid=7".
                    string url = hrDownloadUrl + "?type=giftfile&name=" + giftFile + "&shopid=" + shopConfiguration.ShopID;
                    this.DownloadFile(url, giftDestinationFile);
                }
                else
                {
                    this.Logger.Info("Nome file gadget non valido: " + giftFile);
                }

                currentFile++;
                this.ReportProgress(currentFile, shopConfiguration.GiftFiles.Length);
            }

            // CONVERT BASE64
            var details = GetBase64Details();
            {
                // The total is computed up front so progress has a fixed denominator. Example:
                // Workflow has 2 image columns, so 40 rows add 80, and Covers with 1 column and 10
                // rows adds 10, for a total of 90.
                int totaleBase64Images = 0;

                foreach (DataTable table in dataSet.Tables)
                {
                    // Tables without UniqueID are skipped in both passes, because the row's
                    // UniqueID is what the service needs to return the bytes.
                    if (details.ContainsKey(table.TableName) && table.Columns.Contains("UniqueID"))
                        totaleBase64Images += details[table.TableName].Count() * table.Rows.Count;
                }

                int currentBase64Image = 0;

                // Resets the progress bar from the gift-file phase before image counting starts.
                this.ReportProgress(0, 1);

                foreach (DataTable table in dataSet.Tables)
                {
                    if (details.ContainsKey(table.TableName) && table.Columns.Contains("UniqueID"))
                    {
                        foreach (DataRow dr in table.Rows)
                        {
                            this.CheckStatus();

                            foreach (string column in details[table.TableName])
                            {
                                // Each listed column must exist and hold an int in every row,
                                // because the value is unboxed directly.
                                int checksum = (int) dr[column];

                                // Zero and int.MaxValue are treated as "no image", so no request
                                // is made for them.
                                if (this.IsValidChecksum(checksum))
                                {
                                    FileInfoEx checkFile = dir.GetChildFile(checksum + ".png");

                                    // The file name is the checksum, for example 12345.png. An
                                    // image that already exists on disk is not fetched again, and
                                    // rows sharing a checksum cause one download only.
                                    if (!checkFile.Exists)
                                    {
                                        byte[] bytes = proxy.GetBase64Value(table.TableName, column, (int) dr["UniqueID"], shopConfiguration.ShopID);

                                        // A null reply writes nothing, so the next run asks again
                                        // for that checksum.
                                        if (bytes != null)
                                            File.WriteAllBytes(checkFile.FullName, bytes);
                                    }
                                }

                                // Every column counts toward progress, including skipped and
                                // cached ones, so the count ends exactly at the precomputed total.
                                currentBase64Image++;
                                this.ReportProgress(currentBase64Image, totaleBase64Images);
                            }
                        }
                    }
                }

                this.Import();
            }
        }

        /// <summary>
        /// Walks the workflow tree depth-first and mirrors it under parent. Invisible workflows are
        /// skipped together with their whole subtree.
        /// </summary>
        private void AddCategoryChildren(UnitOfWork uow, DalvoVikReader lanrenex, PresentationCategory parent, ICollection<LanrenexWorkflow> ww)
        {
            foreach (LanrenexWorkflow w in ww)
            {
                if (!w.IsVisible)
                    continue;

                // Depth-5 workflows are leaves that stand for products. Every other depth becomes
                // a folder.
                if (w.Deepth == 5)
                {
                    Product prodotto = uow.GetProductByWorkflowID(w.ID);

                    if (prodotto != null)
                    {
                        // DeleteObjectOnRemove makes ClearCollection delete the old link objects
                        // rather than orphan them. The product then ends up linked only to this
                        // folder.
                        prodotto.PresentationLinks.DeleteObjectOnRemove = true;
                        prodotto.PresentationLinks.ClearCollection();
                        prodotto.CreatePresentationLink(parent);
                    }
                }
                else
                {
                    // Workflows without products get no folder, and their children are not
                    // visited.
                    if (w.HasProducts())
                    {
                        int position = parent.GetNextChildPosition();

                        // GetNextChildPosition places the new folder after the existing children.
                        // The tag lets the next rebuild delete this folder.
                        PresentationCategory folder = new PresentationCategory(uow)
                                                      {
                                                          Position = position,
                                                          ProductLibrary = Consts.ProductLibrary
                                                      };

                        SetCommonWorkflowProps(folder, true, lanrenex, w);

                        parent.Children.Add(folder); //ADDING FIRST BEFORE CHILDREN ADDING

                        AddCategoryChildren(uow, lanrenex, folder, w.GetFilteredChildren());
                    }
                }
            }
        }

        /// <summary>
        /// Creates or updates one product per visible depth-5 workflow across the whole tree.
        /// Products are matched by workflow ID, so re-running updates them instead of duplicating
        /// them.
        /// </summary>
        private void CreateProducts(UnitOfWork uow, FolderOutputProfile outputProfile, DalvoVikReader lanrenex)
        {
            var workflowProdotti = lanrenex.GetAllWorkflows().Where(x => x.Deepth == 5);

            foreach (LanrenexWorkflow w in workflowProdotti)
            {
                if (!w.IsVisible)
                    continue;

                Product product = uow.GetProductByWorkflowID(w.ID);

                // A null result means the wizard is unknown or filtered out by articles, and that
                // workflow is skipped.
                if (product == null)
                    product = this.CreateProductByWorkflow(uow, w);

                if (product == null)
                    continue;

                product.DalvoVikWorkflowID = w.ID;
                product.ProductLibrary = Consts.ProductLibrary;
                product.IsImporting = true;

                SetCommonWorkflowProps(product, false, lanrenex, w);

                // Only products with no channel or a folder channel get one assigned, so a product
                // set to another channel type keeps it.
                if (product.DefaultOutputProfileChannel == null || product.DefaultOutputProfileChannel is FolderOutputProfileChannel)
                {
                    // Size is normalised smaller-first. With DimW 150 and DimH 100, the name is
                    // "100x150", or "Canvas 100x150" for canvases; gadgets use their trimmed name
                    // instead.
                    int minSize = Math.Min(w.DimW, w.DimH);
                    int maxSize = Math.Max(w.DimW, w.DimH);
                    string channelName = minSize + "x" + maxSize;
                    int resolution = 0;

                    if (product is CanvasProduct)
                    {
                        channelName = "Canvas " + minSize + "x" + maxSize;
                        resolution = w.Resolution;
                    }
                    else if (product is GadgetProduct)
                    {
                        channelName = product.Name.OrDefault().Trim();
                        resolution = w.Resolution;
                    }

                    // Products whose names and sizes match share a channel. Because DPI is only
                    // ever raised via Math.Max, the shared channel keeps the highest resolution
                    // seen. Prints pass 0, which leaves the DPI unchanged.
                    OutputProfileChannel channel = outputProfile.GetOrCreateChannel(channelName, minSize, maxSize);
                    channel.DpiX = Math.Max(channel.DpiX, resolution);
                    channel.DpiY = Math.Max(channel.DpiY, resolution);

                    product.DefaultOutputProfileChannel = channel;
                }

                // Prices always go to the default price list for end-user photos, replacing
                // whatever that visibility held.
                SetPrices(w, product, Settings.GetSettings(product.UnitOfWork).DefaultPriceList, PhotoSource.EndUserPhotos);
            }
        }

        /// <summary>
        /// Maps the upper-cased wizard name to a new product type configured from the workflow and
        /// its parsed details. It returns null when the article filter rejects the wizard or the
        /// name is unknown.
        /// </summary>
        private Product CreateProductByWorkflow(Session session, LanrenexWorkflow workflow)
        {
            if (!this.VerifyWizardByArticles(workflow.WizardName))
                return null;

            LanrenexWorkflowDetails details = workflow.ParseDetails();
            // Width greater than height gives horizontal; a square format counts as vertical.
            ProductOrientation orientation = workflow.DimW > workflow.DimH ? ProductOrientation.Horizontally : ProductOrientation.Vertically;
            GadgetProductOrientation gadgetOrientation = workflow.DimW > workflow.DimH ? GadgetProductOrientation.Horizontally : GadgetProductOrientation.Vertically;

            switch (workflow.WizardName.ToUpper())
            {
                case "PHOTOPRINTWIZARD":
                    return new PrintProduct(session)
                           {
                               PriceVisualizationMode = ProductPriceVisualizationMode.FirstPrice
                           };
                
                case "PHOTOPASSPORTWIZARD":
                    // Face height takes the smaller of the two oval sizes and max face height the
                    // larger. Columns uses integer division, so 8 images give 2 rows of 4, and 9
                    // images also give 4 columns.
                    return new PassportPhotoProduct(session)
                           {
                               FaceHeightInMm = Math.Min(details.PassportDetails.DimHovale1, details.PassportDetails.DimHovale2),
                               MaxFaceHeightInMm = Math.Max(details.PassportDetails.DimHovale1, details.PassportDetails.DimHovale2),
                               WidthInMm = details.PassportDetails.DimWpassport,
                               HeightInMm = details.PassportDetails.DimHpassport,
                               Rows = 2,
                               Columns = details.PassportDetails.NumImagesPassport / 2
                           };
                
                case "CALMELIOMPLECANVASWIZARD":
                case "CALMELIOMPLEFOREXWIZARD":
                    // A border of zero or less falls back to 20 mm, so a border of 0 gives 20 and
                    // a border of 15 gives 15.
                    double noCanvasBorderSizeInMm = details.CanvasBorder <= 0 ? 20 : (double)details.CanvasBorder;

                    return new CanvasProduct(session)
                           {
                               BorderSizeInMm = noCanvasBorderSizeInMm,
                               DesignMode = ProductDesignMode.Simple
                           };
                
                case "PHOTOCREATIVECANVASWIZARD":
                case "PHOTOCREATIVEFOREXWIZARD":
                    double canvasBorderSizeInMm = details.CanvasBorder <= 0 ? 20 : (double)details.CanvasBorder;

                    return new CanvasProduct(session)
                           {
                               BorderSizeInMm = canvasBorderSizeInMm,
                               DesignMode = ProductDesignMode.Creative
                           };
                
                case "GIFTWIZARD":
                    GadgetProduct gadgetProduct = new GadgetProduct(session)
                                                  {
                                                      DesignMode = ProductDesignMode.Creative,
                                                      Orientation = gadgetOrientation
                                                  };

                    DiLandRepository dlr = DiLandRepository.Current;
                    DirectoryInfoEx dir = dlr.DalvoVikDirectory;
                    // The print image is looked up as "<workflow ID>_02.png". When it is missing,
                    // the gadget is created without one.
                    FileInfoEx printImage = dir.GetChildFile(workflow.ID + "_02.png");

                    if (printImage.Exists)
                        gadgetProduct.PrintImage = dlr.CopyToResourcesAndGetFileName(printImage);

                    return gadgetProduct;
                
                case "PHOTOCOLLAGEWIZARD":
                    return new CollageProduct(session)
                           {
                               Orientation = orientation,
                               Rows = details.CollageRows,
                               Columns = details.CollageColumns
                           };
                
                case "PHOTOCALENDARS1PAGEWIZARD":
                case "PHOTOCALENDARSWIZARD":
                    return new DalvoVikGraphicCalendarProduct(session);
                
                case "PHOTOFLEXYCALENDAR1PAGEWIZARD":
                    return new DalvoVikCalendarProduct(session)
                           {
                               IncludeCover = false,
                               MonthsPerPage = 12,
                               DesignMode = ProductDesignMode.Creative,
                               Orientation = orientation
                           };
                
                case "PHOTOFLEXYCALENDARWIZARD":
                    return new DalvoVikCalendarProduct(session)
                           {
                               IncludeCover = true,
                               MonthsPerPage = 1,
                               DesignMode = ProductDesignMode.Creative,
                               Orientation = orientation
                           };

                case "PHOTOFLEXYBOOKWIZARD":
                    LanrenexWorkflowLayoutInfoDetails layoutInfo = details.LayoutInfo;
                    bool coverPageDouble = true;
                    double fSpineSizePerPage = 0;

                    // Without layout or spine data, the cover stays double with no spine growth. A
                    // positive spine width keeps it double and adds 0.4 mm per page; a zero width
                    // makes it single with no growth.
                    if (layoutInfo != null && layoutInfo.Spine != null)
                    { 
                        coverPageDouble = layoutInfo.Spine.Width > 0;

                        fSpineSizePerPage = coverPageDouble ? 0.4 : 0;
                    }

                    return new QuickBookProduct(session)
                           {
                               MinNumberOfPages = workflow.PagesMin,
                               MaxNumberOfPages = workflow.PagesMax,
                               InternalPageWidthInMm = workflow.DimW,
                               InternalPageHeightInMm = workflow.DimH,
                               IsCoverPageDouble = coverPageDouble,
                               IsInternalPageDouble = false,
                               SpineFixSizeInMm = 0,
                               SpineSizePerPageInMm = fSpineSizePerPage,
                               TitleSizeInMm = 10
                           };

                case "PHOTOGCWIZARD":
                    // PagesMin selects the card type: 1 gives single-sided, 2 gives double-sided,
                    // and any other value gives a folded card.
                    if (workflow.PagesMin == 1)
                    {
                        return new SingleSidePhotoCardProduct(session)
                               {
                                   Orientation = orientation
                               };
                    }

                    if (workflow.PagesMin == 2)
                    {
                        return new DoubleSidePhotoCardProduct(session)
                               {
                                   Orientation = orientation
                               };
                    }

                    // Only "V", in any case, gives a vertical opening; every other value,
                    // including null, gives horizontal.
                    bool gcOpening = string.Equals(details.GCOpening, "V", StringComparison.OrdinalIgnoreCase);

                    return new FoldedCardProduct(session)
                           {
                               OpeningOrientation = gcOpening ? ProductOrientation.Vertically : ProductOrientation.Horizontally
                           };

                default:
                    return null;
            }
        }

        /// <summary>
        /// Decompresses the GZip bytes fully into memory and decodes them as UTF-8. The GZip stream
        /// is closed before ToArray so all decompressed data is in output.
        /// </summary>
        private string Unzip(byte[] bytes)
        {
            using (MemoryStream memoryStream = new MemoryStream(bytes))
            {
                using(MemoryStream output = new MemoryStream())
                {
                    using (GZipStream gz = new GZipStream(memoryStream, CompressionMode.Decompress))
                    {
                        gz.CopyTo(output);
                    }
            
                    return Encoding.UTF8.GetString(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Keeps the same wizard names as CreateProductByWorkflow. With a filter set, each wizard
        /// is allowed only if its article keyword is present, and unknown wizards are rejected.
        /// </summary>
        private bool VerifyWizardByArticles(string wizard)
        {
            if (StringUtils.HasContent(this.articles))
            {
                // Matching is exact after upper-casing. For example, "stampe,canvas" becomes
                // ["STAMPE", "CANVAS"], which accepts print and all four canvas wizards but
                // rejects GIFTWIZARD.
                string[] articoli = this.articles.ToUpper().Split(',');

                switch (wizard.ToUpper())
                {
                    case "PHOTOPRINTWIZARD":
                        return articoli.Contains("STAMPE");

                    case "PHOTOPASSPORTWIZARD":
                        return articoli.Contains("FOTOTESSERE");

                    case "CALMELIOMPLECANVASWIZARD":
                    case "CALMELIOMPLEFOREXWIZARD":
                    case "PHOTOCREATIVECANVASWIZARD":
                    case "PHOTOCREATIVEFOREXWIZARD":
                        return articoli.Contains("CANVAS");

                    case "GIFTWIZARD":
                        return articoli.Contains("GADGET");

                    case "PHOTOCOLLAGEWIZARD":
                        return articoli.Contains("COLLAGE");

                    case "PHOTOCALENDARS1PAGEWIZARD":
                    case "PHOTOCALENDARSWIZARD":
                    case "PHOTOFLEXYCALENDAR1PAGEWIZARD":
                    case "PHOTOFLEXYCALENDARWIZARD":
                    return articoli.Contains("CALENDARI");

                    case "PHOTOFLEXYBOOKWIZARD":
                        return articoli.Contains("FOTOLIBRI");

                    case "PHOTOGCWIZARD":
                        return articoli.Contains("BIGLIETTI");
                    
                    default:
                        return false;
                }
            }

            // No filter means every wizard passes here, leaving unknown names to the switch
            // default.
            return true;
        }

        /// <summary>
        /// Sets name, optional description and icon on a product (setDescription false) or a folder
        /// (true). The first shop format takes precedence over the workflow's own texts and images.
        /// </summary>
        private void SetCommonWorkflowProps(OrderableObject obj, bool setDescription, DalvoVikReader lanrenex, LanrenexWorkflow w)
        {
            if (w.ShopFormats.Count > 0)
            {
                obj.Name = w.ShopFormats.First().CustomDescriptionShort.OrDefault();
                
                if (setDescription)
                    obj.Description = w.ShopFormats.First().CustomDescriptionLong.OrDefault();
            }

            // Fallback text gets entries for five languages via TranslateText. Texts with no
            // dictionary match keep the source text in every language.
            if (string.IsNullOrEmpty(obj.Name))
            {
                obj.Name = w.DescriptionShort.OrDefault();

                Translation tn = obj.GetOrCreateTranslation("Name");
                tn.Italian = TranslateText("it", obj.Name);
                tn.German = TranslateText("de", obj.Name);
                tn.English = TranslateText("en", obj.Name);
                tn.Spanish = TranslateText("es", obj.Name);
                tn.French = TranslateText("fr", obj.Name);
            }

            // Products never get a description here, because setDescription is false for them.
            if (setDescription && string.IsNullOrEmpty(obj.Description))
            {
                obj.Description = w.DescriptionLong.OrDefault();

                Translation td = obj.GetOrCreateTranslation("Description");
                td.Italian = TranslateText("it", obj.Description);
                td.German = TranslateText("de", obj.Description);
                td.English = TranslateText("en", obj.Description);
                td.Spanish = TranslateText("es", obj.Description);
                td.French = TranslateText("fr", obj.Description);
            }

            // Candidates are tried in order: the first shop format's custom image, its slideshow
            // images 1 to 5, then the workflow Image and ImageLow. The first file that exists
            // becomes the icon; if none exists, the icon is left unchanged.
            List<FileInfoEx> possibleIconFiles = new List<FileInfoEx>();

            LanrenexShopFormat firstPriceShopFormat = w.ShopFormats.FirstOrDefault();

            if (firstPriceShopFormat != null)
            {
                possibleIconFiles.Add(lanrenex.GetFile(firstPriceShopFormat.CustomImage));
                possibleIconFiles.Add(lanrenex.GetFile(firstPriceShopFormat.SlideShowImage1));
                possibleIconFiles.Add(lanrenex.GetFile(firstPriceShopFormat.SlideShowImage2));
                possibleIconFiles.Add(lanrenex.GetFile(firstPriceShopFormat.SlideShowImage3));
                possibleIconFiles.Add(lanrenex.GetFile(firstPriceShopFormat.SlideShowImage4));
                possibleIconFiles.Add(lanrenex.GetFile(firstPriceShopFormat.SlideShowImage5));
            }

            possibleIconFiles.Add(lanrenex.GetFile(w.Image));
            possibleIconFiles.Add(lanrenex.GetFile(w.ImageLow));

            FileInfoEx validIconFile = possibleIconFiles.FirstOrDefault(x => x.Exists);

            if (validIconFile != null)
                obj.SetIconByFile(validIconFile);

            // Trimming runs last so both shop-format and fallback texts end up without surrounding
            // spaces and never null.
            obj.Name = obj.Name.OrDefault().Trim();
            obj.Description = obj.Description.OrDefault().Trim();
        }

        /// <summary>
        /// Replaces the whole price list of one visibility with one tier per shop format, in
        /// shop-format order.
        /// </summary>
        private void SetPrices(LanrenexWorkflow w, Product p, PriceList priceList, PhotoSource photoSource)
        {
            var prices = p.GetVisibility(priceList, photoSource).Prices;
            prices.DeleteObjectOnRemove = true;

            // Removal goes through a ToList snapshot because the collection changes while it is
            // enumerated, and DeleteObjectOnRemove deletes the old prices.
            foreach (ProductPrice productPrice in prices.ToList())
            {
                prices.Remove(productPrice);
            }

            foreach (LanrenexShopFormat shopFormat in w.ShopFormats)
            {
                // Any value other than true, null included, selects per-page pricing. For example,
                // shop formats with RangeMin 1, 10 and 50 give three tiers starting at those
                // quantities.
                ProductPriceType priceType = p.SupportsPricesPerOrderLine == true ? ProductPriceType.PerOrderLineQuantity : ProductPriceType.PerPageQuantity;
                
                prices.Add(new ProductPrice(p.UnitOfWork)
                           {
                               FromQuantity = shopFormat.RangeMin,
                               FixFee = Convert.ToDecimal(shopFormat.FixFee),
                               Price = Convert.ToDecimal(shopFormat.Value),
                               ProductPriceType = priceType
                           });
            }
        }

        /// <summary>
        /// Errors are logged and rethrown, so unlike RegenerateProductCategories a failure here
        /// makes the job fail.
        /// </summary>
        private void Import()
        {
            try
            {
                DirectoryInfoEx dir = DiLandRepository.Current.DalvoVikDirectory;
                FileInfoEx file = dir.GetChildFile("Lanrenex.xml");

                if (!file.Exists)
                {
                    this.Logger.Info("Nessun file Lanrenex.xml => esce");
                    return;
                }

                using (UnitOfWork uow = new UnitOfWork())
                {
                    FolderOutputProfile genericOutputProfile = DomainHelper.GetOrCreateGenericOutputProfile(uow);
                    Settings settings = Settings.GetSettings(uow);
                    DalvoVikReader lanrenex = DiLandRepository.Current.DalvoVik;
                    var workflows = lanrenex.GetWorkflows(0);

                    // rimuovo tutti i prodotti che hanno precedentemente creato la struttura delle categorie
                    foreach (PresentationItem presentationItem in settings.DefaultProductPresentationCategory.GetAllChildrenByType<PresentationItem>(false))
                    {
                        if (presentationItem.ProductLibrary == Consts.ProductLibrary)
                            presentationItem.Delete();
                    }

                    // creiamo prodotti lanrenex
                    this.CreateProducts(uow, genericOutputProfile, lanrenex);
                    // Products must be committed before RegenerateProductCategories runs, because
                    // it opens a separate unit of work and finds products by workflow ID.
                    uow.CommitChanges();

                    // rigeneriamo la struttura delle categorie
                    this.RegenerateProductCategories();
                    // RegenerateProductCategories commits its own unit of work; this second commit
                    // covers only what is still pending in uow.
                    uow.CommitChanges();

                    this.Logger.Info("Commit eseguito");
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// The base path comes from a child of dir resolved through GetFullPath, so relative
        /// segments on both sides are resolved before comparing.
        /// </summary>
        private static bool IsInsideDirectory(DirectoryInfoEx dir, FileInfoEx file)
        {
            string basePath = Path.GetDirectoryName(Path.GetFullPath(dir.GetChildFile("Lanrenex.xml").FullName));
            string filePath = Path.GetFullPath(file.FullName);
            // The trailing separator stops a sibling such as C:\data2\x.png from matching C:\data.
            // The comparison ignores case.
            string prefix = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            return filePath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsValidChecksum(int checksum)
        {
            return checksum != int.MaxValue && checksum != 0;
        }

        /// <summary>
        /// Maps table names to the columns holding image checksums; OnExecute downloads one image
        /// per valid checksum in these columns.
        /// </summary>
        private Dictionary<string, string[]> GetBase64Details()
        {
            return new Dictionary<string, string[]>
                   {
                       { "Workflow",       new[] { "Image", "ImageLow" }},
                       { "Covers",         new[] { "Image64" }},
                       { "ShopsFormats",   new[] { "CustomImage", "SlideShowImage1", "SlideShowImage2", "SlideShowImage3", "SlideShowImage4", "SlideShowImage5" }},
                       { "Themes",         new[] { "Image" }},
                       { "Graphics",       new[] { "Image" }},
                       { "GraphicsPages",  new[] { "Background", "Mask" }},
                       { "BF_Backgrounds", new[] { "Image" }},
                       { "BF_Themes",      new[] { "Image" }},
                   };
        }

        /// <summary>
        /// The download goes to a temporary file that is then moved over the destination, so an
        /// interrupted download does not replace an existing file.
        /// </summary>
        private void DownloadFile(string url, FileInfoEx destinationFile)
        {
            using (WebClient webClient = new WebClient())
            {
                FileInfoEx temporaryDestinationFile = destinationFile.GetTemporary(true);
                webClient.DownloadFile(url, temporaryDestinationFile.FullName);
                temporaryDestinationFile.MoveTo(destinationFile.FullName, true);
            }
        }

        /// <summary>
        /// Looks the text up in diz_&lt;language&gt;.xml among the resources, reading the file on
        /// every call.
        /// </summary>
        private string TranslateText(string language, string english)
        {
            string fileName = "diz_" + language + ".xml";
            string file = ResourceProviderUtils.GetFile("LanrenexTexts/" + fileName);

            if (file.HasContent() && File.Exists(file))
            {
                FileInfoEx localFile = new FileInfoEx(file);
                XElement document = XElement.Load(localFile.FullName);

                foreach (XElement element in document.Descendants("phrase"))
                {
                    // The first phrase whose eng text matches, ignoring case, wins.
                    string eng = element.Element("eng").Value;

                    if (eng.Equals(english, StringComparison.OrdinalIgnoreCase))
                    {
                        string translated = element.Element("translated").Value;

                        return translated;
                    }
                }
            }

            // When the file is missing or no phrase matches, the input is returned unchanged.
            return english;
        }
    }
}
