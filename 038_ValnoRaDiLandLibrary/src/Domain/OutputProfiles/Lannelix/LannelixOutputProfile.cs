/*
 * Configures a minilab output profile whose channels are imported from a spreadsheet, places the
 * resulting products in presentation categories, and prices orders through a remote order service
 * client. Customer and drop-off fields are held as custom property values. Setting DealerNumber
 * outside loading, and every save, looks up the drop-off IDs for that dealer number, and each save
 * also writes the dealer number into an ini file. Pricing starts at
 * VerifyOrderPreProcessParameters, which runs only while the order has no stored pricing element:
 * it clears old price rows, gathers line summaries and calls UpdateOrderProductPrices, which wraps
 * DoUpdateOrderProductPrices. That method sends a cart to PriceCalculation, matches the returned
 * items back to summaries with FindLine, adds OrderProductPrice rows, and stores XML pricing and
 * promotion elements on the order as strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.SmartPhoto;
using Org.Mentalis.Files;
using OrderServiceClient = ValnoRa.DiLand.Library.SmartPhoto.OrderServiceClient;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix
{
    [CreableType("Lannelix"), MapInheritance(MapInheritanceType.ParentTable)]
    public class LannelixOutputProfile : MinilabOutputProfile
    {
        /// <summary>
        /// Passed to the Guid constructor when building the cart, so it must keep a valid GUID
        /// format; a malformed value throws inside DoUpdateOrderProductPrices and ends up as the
        /// order's pricing error flag.
        /// </summary>
        public readonly string AccountID = "00000000-0000-0000-0000-000000000000";
        public readonly string DomainID = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Sent to PriceCalculation and handed to LannelixUpdatePricesJob, so both the per-order
        /// pricing and the price update job use the same point of sale.
        /// </summary>
        public readonly string PointOfSaleID = "00000000-0000-0000-0000-000000000000";

        public LannelixOutputProfile(Session session)
            : base(session)
        {
        }

        [Exportable(Overwrite = false)]
        [DomainField("Address line 1", DomainFieldType.String), NonPersistent]
        public string AddressLine1
        {
            get { return GetCustomPropertyValue<string>("AddressLine1"); }
            set { SetCustomPropertyValue("AddressLine1", value); }
        }

        /// <summary>
        /// Publishing, composition checks before processing and promotional codes are all switched
        /// on unconditionally for this profile.
        /// </summary>
        public override bool CanBePublished
        {
            get { return true; }
        }

        public override bool CheckCompositionErrorsBeforeProcess
        {
            get { return true; }
        }

        [Exportable(Overwrite = false)]
        [DomainField("City", DomainFieldType.String), NonPersistent]
        public string City
        {
            get { return GetCustomPropertyValue<string>("City"); }
            set { SetCustomPropertyValue("City", value); }
        }

        [Exportable(Overwrite = false)]
        [DomainField("Country ISO3", DomainFieldType.String), NonPersistent]
        public string CountryISO3
        {
            get { return GetCustomPropertyValue<string>("CountryISO3"); }
            set { SetCustomPropertyValue("CountryISO3", value); }
        }

        /// <summary>
        /// Changing the dealer number outside of loading triggers a drop-off lookup right away, so
        /// the drop-off fields follow the dealer number as soon as it is edited; during loading the
        /// stored values are kept as they are.
        /// </summary>
        [Exportable(Overwrite = false)]
        [DomainField("Dealer number", DomainFieldType.String), NonPersistent]
        public string DealerNumber
        {
            get { return GetCustomPropertyValue<string>("DealerNumber"); }
            set
            {
                SetCustomPropertyValue("DealerNumber", value);
                if (IsLoading == false)
                {
                    UpdateDropOffPointsIDs();
                }
            }
        }

        [Exportable(Overwrite = false)]
        [DomainField("DropOff point ID", DomainFieldType.String), NonPersistent]
        public string DropOffPointID
        {
            get { return GetCustomPropertyValue<string>("DropOffPointID"); }
            set
            {
                SetCustomPropertyValue("DropOffPointID", value);
                OnPropertyChanged("DropOffPointID");
            }
        }

        [Exportable(Overwrite = false)]
        [DomainField("DropOff point partner ID", DomainFieldType.String), NonPersistent]
        public string DropOffPointPartnerID
        {
            get { return GetCustomPropertyValue<string>("DropOffPointPartnerID"); }
            set
            {
                SetCustomPropertyValue("DropOffPointPartnerID", value);
                OnPropertyChanged("DropOffPointPartnerID");
            }
        }

        [Exportable(Overwrite = false)]
        [DomainField("First name", DomainFieldType.String), NonPersistent]
        public string FirstName
        {
            get { return GetCustomPropertyValue<string>("FirstName"); }
            set { SetCustomPropertyValue("FirstName", value); }
        }

        [Exportable(Overwrite = false)]
        [DomainField("Last name", DomainFieldType.String), NonPersistent]
        public string LastName
        {
            get { return GetCustomPropertyValue<string>("LastName"); }
            set { SetCustomPropertyValue("LastName", value); }
        }

        public override bool SupportsPromotionalCodes
        {
            get { return true; }
        }

        [Exportable(Overwrite = false)]
        [DomainField("Zip code", DomainFieldType.String), NonPersistent]
        public string ZipCode
        {
            get { return GetCustomPropertyValue<string>("ZipCode"); }
            set { SetCustomPropertyValue("ZipCode", value); }
        }

        /// <summary>
        /// Sets the defaults for a new profile: 300 dpi, no resizing of images, cropping for fill
        /// and white borders for fit, empty customer fields and "BEL" as country, then builds the
        /// default channels.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Name = "Lannelix";
            DpiX = 300;
            DpiY = 300;
            // Drive root of the system folder plus "maxilab"; for example, with the system folder
            // at C:\Windows\System32 this gives C:\maxilab.
            Destination = Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), "maxilab");
            CanReduceImages = false;
            CanEnlargeImages = false;
            FillImageBehaviour = FillImageBehaviour.Crop;
            FitImageBehaviour = FitImageBehaviour.ApplyWhiteBorders;
            DropOffPointPartnerID = string.Empty;
            DropOffPointID = string.Empty;
            // Setting the dealer number to empty here still reaches UpdateDropOffPointsIDs when
            // not loading, but the empty check there skips the lookup, so the two drop-off IDs
            // stay empty.
            DealerNumber = string.Empty;
            LastName = string.Empty;
            FirstName = string.Empty;
            AddressLine1 = string.Empty;
            City = string.Empty;
            ZipCode = string.Empty;
            CountryISO3 = "BEL";
            // Envelope numbers are shown through FormatEnvelopeNumber, so with dealer number "123"
            // and candidate 370000 the envelope reads "123-370000".
            InitialEnvelopeNumber = 370000;
            GenerateChannels();
        }

        /// <summary>
        /// Any two order lines may share one envelope; this profile never splits an order by line.
        /// </summary>
        public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2)
        {
            return true;
        }

        /// <summary>
        /// Runs the base generation first, then, only when a spreadsheet file is given and exists,
        /// reads the first sheet and creates or updates one channel per row. Each row must have the
        /// columns Name, Width, Height, DPI, Category, Product, Product ID and Product Code; Width,
        /// Height and DPI go through int.Parse, so an empty or non-numeric cell throws and stops
        /// the import at that row.
        /// </summary>
        public override void GenerateChannels(FileInfoEx file = null)
        {
            base.GenerateChannels(file);
            if (file != null && file.Exists)
            {
                var dataSet = ExcelUtils.GetDataSet(file.FullName);
                var table = dataSet.Tables[0];
                foreach (DataRow row in table.Rows)
                {
                    var name = row["Name"].ToString();
                    var w = int.Parse(row["Width"].ToString());
                    var h = int.Parse(row["Height"].ToString());
                    var dpi = int.Parse(row["DPI"].ToString());
                    var cat = row["Category"].ToString();
                    var prod = row["Product"].ToString();

                    // The channel is looked up or built by name through the factory; its codes,
                    // size in millimetres and dpi are overwritten from the row every time, while a
                    // product is made only for a channel the session reports as new.
                    var outputChannel = (LannelixOutputProfileChannel)GenerateChannel(name, e => new LannelixOutputProfileChannel(e));
                    outputChannel.ProductID = row["Product ID"].ToString();
                    outputChannel.ProductCode = row["Product Code"].ToString();
                    outputChannel.WidthInMm = w;
                    outputChannel.HeightInMm = h;
                    outputChannel.DpiX = dpi;
                    outputChannel.DpiY = dpi;

                    if (Session.IsNewObject(outputChannel))
                    {
                        Product product = null;
                        // The Product column chooses the product type: only the exact text
                        // "Gadget" makes a GadgetProduct, and anything else, including an empty
                        // cell, makes a PrintProduct.
                        switch (prod)
                        {
                            case "Gadget":
                                product = new GadgetProduct(Session);
                                break;
                            default:
                                product = new PrintProduct(Session);
                                break;
                        }
                        product.Name = name;
                        product.DefaultOutputProfileChannel = outputChannel;

                        SpecialPresentationCategory spc;
                        // Spaces are removed before matching the enum, so a category cell "Large
                        // Prints" becomes LargePrints and sets the special category; text that
                        // matches no value becomes a child category by that name under the default
                        // presentation category.
                        if (Enum.TryParse(cat.Replace(" ", string.Empty), out spc))
                        {
                            product.SpecialPresentationCategory = spc;
                        }
                        else
                        {
                            var rootPresentationCategory = Settings.GetSettings(Session).DefaultProductPresentationCategory;
                            product.IsImporting = true;
                            product.CreatePresentationLink(rootPresentationCategory.GetOrCreateChildCategoryByName(cat));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Comma-separated groups of field names, with "+" joining names inside a group; the order
        /// here is the order the groups are listed in.
        /// </summary>
        public override string GetCustomFields()
        {
            return "Destination,DealerNumber,DropOffPointID,DropOffPointPartnerID,FirstName+LastName,AddressLine1,City,ZipCode+CountryISO3";
        }

        /// <summary>
        /// Written in the "description|pattern" form used by file dialog filters, limiting the
        /// spreadsheet choice to .xlsx files.
        /// </summary>
        public override string GetFileFilterForChannelsGeneration()
        {
            return "Lannelix.xlsx|*.xlsx";
        }

        /// <summary>
        /// Same comma and "+" grouping as GetCustomFields, listing the customer, address and
        /// drop-off fields that the profile needs filled in at setup.
        /// </summary>
        public override string GetInitialConfigurableAndRequiredFields()
        {
            return "DealerNumber+FirstName+LastName,AddressLine1+ZipCode,City+CountryISO3,DropOffPointID+DropOffPointPartnerID";
        }

        public override BitmapSource GetLogoImage()
        {
            return PresentationHelper.GetImage("OutputProfiles/Lannelix.png");
        }

        public override Type GetOutputProfileChannelType()
        {
            return typeof(LannelixOutputProfileChannel);
        }

        public override IEnumerable<OutputProfileType> GetOutputProfileTypes()
        {
            yield return OutputProfileType.Lab;
        }

        /// <summary>
        /// The job gets the destination directory computed at this moment, so a later change of
        /// Destination does not affect a job already created.
        /// </summary>
        public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey)
        {
            return new LannelixProcessOrderEnvelopeJob(orderEnvelopeKey, GetDestinationDirectory()); ;
        }

        /// <summary>
        /// Chooses the category a product is filed under when categories are regenerated. Products
        /// on a channel of this profile first get a "Wall Deco" category, created and given its
        /// image even when the product ends up elsewhere; a product code prefix, matched ignoring
        /// case, then picks ALU Poster (FOREX), Canvas (PHOTOCANVAS) or Acrylic Photo (Acryl),
        /// checked in that order. For example, product code "PhotoCanvas30x40" lands in Wall
        /// Deco/Canvas.
        /// </summary>
        public override PresentationCategory GetProductCategoryForRegenerateProductCategories(Product product, PresentationCategory root)
        {
            var installDataDirectory = DiLandRepository.Current.InstallDataDirectory;
            var outputChannel = product.DefaultOutputProfileChannel as LannelixOutputProfileChannel;
            if (outputChannel != null)
            {
                var wallDecosDir = root.GetOrCreateChildCategoryByName("Wall Deco");
                wallDecosDir.SetImageByFile(installDataDirectory.GetChildFile("WallDeco.jpg"));
                if (outputChannel.ProductCode.StartsWith("FOREX", StringComparison.OrdinalIgnoreCase))
                {
                    var dir = wallDecosDir.GetOrCreateChildCategoryByName("ALU Poster");
                    dir.SetIconByFile(installDataDirectory.GetChildFile("ALUPoster.jpg"));
                    dir.Image = null;
                    return dir;
                }
                else if (outputChannel.ProductCode.StartsWith("PHOTOCANVAS", StringComparison.OrdinalIgnoreCase))
                {
                    var dir = wallDecosDir.GetOrCreateChildCategoryByName("Canvas");
                    dir.SetIconByFile(installDataDirectory.GetChildFile("SimpleCanvas.jpg"));
                    dir.Image = null;
                    return dir;
                }
                else if (outputChannel.ProductCode.StartsWith("Acryl", StringComparison.OrdinalIgnoreCase))
                {
                    var dir = wallDecosDir.GetOrCreateChildCategoryByName("Acrylic Photo");
                    var nameTranslation = dir.GetOrCreateTranslation("Name");
                    nameTranslation.French = "Photo sur Plexi";
                    nameTranslation.Dutch = "Foto op Plexiglas";
                    dir.SetIconByFile(installDataDirectory.GetChildFile("AcrylCategory.jpg"));
                    dir.Image = null;
                    return dir;
                }
                else if (product.SpecialPresentationCategory != SpecialPresentationCategory.None)
                {
                    return null;
                }
            }
            // Print products go under the Prints special category; the subfolder comes from the
            // channel type, where a channel of this profile always gives "Lab Prints".
            if (product is PrintProduct)
            {
                var printsDir = root.GetOrCreateChildrenSpecialPresentationCategory(SpecialPresentationCategory.Prints);
                PresentationCategory dir = null;
                // Products whose channel is not a Lannelix channel also reach this branch. They are
                // split into instant prints (local printer) and shop prints.
                if (product.DefaultOutputProfileChannel is LannelixOutputProfileChannel)
                {
                    dir = printsDir.GetOrCreateChildCategoryByName("Lab Prints");
                    dir.SetIconByFile(installDataDirectory.GetChildFile("LabPrints.jpg"));
                }
                else if (product.DefaultOutputProfileChannel.IsLocalPrinter)
                {
                    dir = printsDir.GetOrCreateChildCategoryByName("Instant Prints");
                    dir.SetIconByFile(installDataDirectory.GetChildFile("InstantPrints.jpg"));
                }
                else
                {
                    dir = printsDir.GetOrCreateChildCategoryByName("Shop Prints");
                    dir.SetIconByFile(installDataDirectory.GetChildFile("ShopPrints.jpg"));
                }

                return dir;
            }
            else if (product is PhotoBookCollectionProduct)
            {
                var dir = root.GetOrCreateChildCategoryByName("The Collection");
                dir.SetImageByFile(installDataDirectory.GetChildFile("Collection.jpg"));
                return dir;
            }
            return null;
        }

        public override Job GetUpdatePricesJob()
        {
            // The job uses the fixed PointOfSaleID, the same one used for per-order pricing.
            return new LannelixUpdatePricesJob(PointOfSaleID);
        }

        /// <summary>
        /// Only the Prints and LargePrints special categories receive an image; every other
        /// category is left as it is.
        /// </summary>
        public override void InitializeSpecialPresentationCategory(PresentationCategory category)
        {
            var installDataDirectory = DiLandRepository.Current.InstallDataDirectory;
            switch (category.SpecialPresentationCategory)
            {
                case SpecialPresentationCategory.Prints:
                    category.SetImageByFile(installDataDirectory.GetChildFile("Prints.jpg"));
                    break;

                case SpecialPresentationCategory.LargePrints:
                    category.SetImageByFile(installDataDirectory.GetChildFile("LargePrints.jpg"));
                    break;
            }
        }

        /// <summary>
        /// Any code is accepted here; what the pricing service says about the code is stored on the
        /// order as LannelixPromotionCodeErrorMessage.
        /// </summary>
        public override bool IsValidPromotionalCode(string promotionalCode)
        {
            return true;
        }

        /// <summary>
        /// Each subdirectory of the destination is an order folder that counts as pending until a
        /// file named "Transferred" exists in it. The method returns true at the first folder
        /// lacking that file, and false when the destination does not exist or every folder has the
        /// marker.
        /// </summary>
        public override bool ThereArePendingTrasferOrders()
        {
            var path = GetDestinationDirectory();
            if (System.IO.Directory.Exists(path))
            {
                foreach (var dir in System.IO.Directory.GetDirectories(path))
                {
                    var orderID = new DirectoryInfo(dir).Name;
                    var trasferredFileInfo = Path.Combine(dir, "Transferred");
                    if (File.Exists(trasferredFileInfo) == false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Failures never propagate to the caller. All three stored Lannelix fields are cleared and
        /// the error flag is set, so a later check sees an empty pricing element and prices again.
        /// </summary>
        public override void UpdateOrderProductPrices(Order order, IList<OrderLineSummary> lines)
        {
            try
            {
                DoUpdateOrderProductPrices(order, lines);
                // The flag is cleared only after the whole pricing run has finished, so a run that
                // throws part way keeps it set through the catch below.
                order.HasErrorInUpdateOrderProductPrices = false;
            }
            catch (Exception ex)
            {
                order.LannelixOrderPricingElement = string.Empty;
                order.LannelixOrderPromotionElement = string.Empty;
                order.LannelixPromotionCodeErrorMessage = string.Empty;
                order.HasErrorInUpdateOrderProductPrices = true;
                LogManager.GenericLogger.Error("UpdateOrderProductPrices", ex);
            }
        }

        /// <summary>
        /// Keeps the "dealernumber" key of the "device" section in LannelixLab.ini equal to
        /// DealerNumber. The parent folder is created first so the reader and writer have a place
        /// to work; the value is written only when it differs by an ordinal, case-sensitive
        /// comparison, so an unchanged number leaves the file untouched. Any failure is logged and
        /// swallowed, so saving the profile goes on.
        /// </summary>
        public void UpdateLannelixLabFile()
        {
            try
            {
                var file = new FileInfoEx(@"C:\zero\config\output\LannelixLab.ini");
                file.Parent.Require();
                var ini = new IniReader(file.FullName);
                if (string.Equals(ini.ReadString("device", "dealernumber", string.Empty), DealerNumber, StringComparison.Ordinal) == false)
                {
                    ini.Write("device", "dealernumber", DealerNumber);
                }
            }
            catch (Exception ex)
            {
                LogManager.GenericLogger.Error(ex);
            }
        }

        /// <summary>
        /// Prices the order only while its pricing element is null or empty, which covers both a
        /// new order and one whose last pricing attempt failed.
        /// </summary>
        public override void VerifyOrderPreProcessParameters(Order order)
        {
            if (string.IsNullOrEmpty(order.LannelixOrderPricingElement))
            {
                var lines = new List<OrderLineSummary>();
                foreach (var orderLine in order.Lines)
                {
                    // Only lines sent to a channel of this profile are priced; other lines give no
                    // summaries.
                    if (orderLine.OutputProfileChannel is LannelixOutputProfileChannel)
                    {
                        lines.AddRange(orderLine.GetOrderLineSummary("it"));
                    }
                }
                if (order.OrderProductPrices.Count > 0)
                {
                    // With DeleteObjectOnRemove set, each removed price row is deleted, not merely
                    // taken out of the collection; iterating a ToList copy lets Remove change the
                    // collection during the loop.
                    order.OrderProductPrices.DeleteObjectOnRemove = true;
                    foreach (var op in order.OrderProductPrices.ToList())
                    {
                        order.OrderProductPrices.Remove(op);
                    }
                }

                // Goes through the wrapper, so a pricing failure leaves the order unpriced with
                // its error flag set instead of throwing to the caller.
                UpdateOrderProductPrices(order, lines);
            }
        }

        protected override void AddValidationErrors(Action<string> add)
        {
            base.AddValidationErrors(add);
        }

        /// <summary>
        /// Prefixes the candidate number with the dealer number and a hyphen; an empty dealer
        /// number gives a leading hyphen, such as "-370000".
        /// </summary>
        protected override string FormatEnvelopeNumber(int candidateNumber)
        {
            return string.Format("{0}-{1}", DealerNumber, candidateNumber);
        }

        /// <summary>
        /// Drop-off IDs are refreshed from the dealer number before the ini file is written and
        /// before the base save, so the saved profile carries the IDs matching its current dealer
        /// number.
        /// </summary>
        protected override void OnSaving()
        {
            UpdateDropOffPointsIDs();
            UpdateLannelixLabFile();
            base.OnSaving();
        }

        /// <summary>
        /// Sums prices per VAT rate, adding a zero entry the first time a rate appears; for
        /// example, adding 5.00 and then 3.00 at rate 21 leaves 8.00 under 21.
        /// </summary>
        private void AddVatRateAmount(IDictionary<decimal, decimal> vatRatesAndTotals, decimal vatRate, decimal total)
        {
            if (vatRatesAndTotals.ContainsKey(vatRate) == false)
            {
                vatRatesAndTotals.Add(vatRate, 0);
            }
            vatRatesAndTotals[vatRate] += total;
        }

        /// <summary>
        /// Builds a cart from the summaries, asks the service for prices, then turns the result
        /// into price rows and XML. Any exception before the logging block, including an empty cart
        /// or a failed service call, propagates to UpdateOrderProductPrices; failures in logging or
        /// in adding advantages are only logged and pricing continues.
        /// </summary>
        private void DoUpdateOrderProductPrices(Order order, IList<OrderLineSummary> lines)
        {
            var logger = LogManager.GetLogger(this, LoggerInformation.Info);
            var vatRatesAndTotals = new Dictionary<decimal, decimal>();
            var client = LannelixUtils.GetOrderServiceClient();
            var cart = new ShoppingCart();
            cart.AccountId = new Guid(AccountID);
            var list = new List<ValnoRa.DiLand.Library.SmartPhoto.OrderItem>();
            foreach (var line in lines)
            {
                // Only summaries whose product's default channel belongs to this profile go into
                // the cart; Quantity and NumberOfPages become Quantity and VariableQuantity, which
                // FindLine later matches on.
                var outputChannel = line.Product.DefaultOutputProfileChannel as LannelixOutputProfileChannel;
                if (outputChannel != null)
                {
                    var item = new ValnoRa.DiLand.Library.SmartPhoto.OrderItem
                    {
                        ProductCode = outputChannel.ProductCode,
                        Quantity = line.Quantity,
                        VariableQuantity = line.NumberOfPages,
                    };                    
                    list.Add(item);
                }
            }
            // An empty cart throws before the service is called; the wrapper turns this into the
            // pricing error state.
            if (list.Count == 0)
            {
                throw new ApplicationException("SmartPhoto.OrderServiceClient: il carrello è vuoto!");
            }
            cart.Items = list.ToArray();
            cart.PromotionCode = order.PromotionalCode;

            var result = client.PriceCalculation(new Guid(PointOfSaleID), cart);
            
            // Logs the request and the response as XML; a serialization or parse failure here is
            // logged and does not stop pricing.
            try
            {
                var inputXml = XElement.Parse(SerializationUtils.SerializeToStringUsingDataContract(cart));
                var outputXml = XElement.Parse(SerializationUtils.SerializeToStringUsingDataContract(result));
                logger.Info("PriceCalculation", LogParams.Add("Input", inputXml).And("Result", outputXml));
            }
            catch (Exception ex)
            {
                logger.Error("Eccezione nel logger", ex);
            }
            {
                // Works on a copy so each matched summary can be removed, letting two identical
                // lines with the same code, quantity and pages each take one returned item. An
                // item with no matching summary is skipped and adds nothing to the rows or the VAT
                // totals.
                var linesClone = lines.ToList();
                foreach (var item in result.Order.Items)
                {
                    var line = FindLine(item.ProductCode, item.Quantity, item.VariableQuantity, linesClone);
                    if (line != null)
                    {
                        linesClone.Remove(line);
                        // Every row carries the order's startup price as its service fee. Discount
                        // is the list value minus the charged price; for example, unit price 0.50,
                        // quantity 10 and price 4.00 give a discount of 1.00.
                        order.OrderProductPrices.Add(new OrderProductPrice(Session)
                        {
                            Product = line.Product,
                            PaperType = line.PaperType,
                            Quantity = item.Quantity,
                            UnitPrice = item.Pricing.UnitPrice,
                            ServiceFee = result.Order.Pricing.StartupPrice,
                            Price = item.Pricing.Price,
                            Discount = item.Pricing.UnitPrice * item.Quantity - item.Pricing.Price,
                            VatRate = item.Pricing.VatRate,
                            NumberOfPages = item.VariableQuantity,
                            CurrentOrderLineGuid = line.CurrentOrderLineGuid
                        });
                        AddVatRateAmount(vatRatesAndTotals, item.Pricing.VatRate, item.Pricing.Price);
                    }
                }
                // The startup price is added to the totals under its own VAT rate; shipment and
                // handling prices are not added to the VAT totals.
                AddVatRateAmount(vatRatesAndTotals, result.Order.Pricing.StartupVatRate, result.Order.Pricing.StartupPrice);

                var vatTotals = new List<XElement>();
                foreach (var vatRate in vatRatesAndTotals.Keys)
                {
                    // Totals are gross, so the net part is the gross divided by 1 plus the rate as
                    // a fraction, rounded to 2 decimals: 12.10 at rate 21 gives 12.10 / 1.21 =
                    // 10.00 net and 2.10 VAT. The element text is the net amount.
                    var vatTotal = decimal.Round(vatRatesAndTotals[vatRate] / (vatRate / 100 + 1), 2);
                    var vatAmount = vatRatesAndTotals[vatRate] - vatTotal;
                    vatTotals.Add(new XElement("VatTotal", 
                        new XAttribute("VatRate", LannelixUtils.FormatDecimal(vatRate)),
                        new XAttribute("VatAmount", LannelixUtils.FormatDecimal(vatAmount)),
                        LannelixUtils.FormatDecimal(vatTotal)));
                }

                // Each price without discount adds its discount back to the charged price; for
                // example, shipment 5.00 with a shipment discount of 2.00 gives 7.00.
                var shipmentPriceWODiscount = result.Order.Pricing.ShipmentPrice + result.Order.Pricing.ShipmentDiscount;
                var handlingPriceWODiscount = result.Order.Pricing.HandlingPrice + result.Order.Pricing.HandlingDiscount;
                var startUpPriceWODiscount = result.Order.Pricing.StartupPrice + result.Order.Pricing.StartupDiscount;
                var totalPriceWOVat = result.Order.Pricing.TotalPrice - result.Order.Pricing.TotalVAT;
                // The total discount is used when it is above zero, otherwise the subtotal
                // discount; the total without discount is the total price plus the chosen one.
                var subTotal = result.Order.Pricing.TotalDiscount > 0 ? result.Order.Pricing.TotalDiscount : result.Order.Pricing.SubTotalDiscount;
                var totalPriceWODiscount = result.Order.Pricing.TotalPrice + subTotal;
                var orderPricingElement = new XElement("OrderPricing",
                    new XAttribute("Party", "Consumer"),
                    new XElement("Cost",
                        new XAttribute("Type", "Shipment"),
                        new XAttribute("Price", LannelixUtils.FormatDecimal(result.Order.Pricing.ShipmentPrice)),
                        new XAttribute("PriceWODiscount", LannelixUtils.FormatDecimal(shipmentPriceWODiscount)),
                        new XAttribute("VatRate", LannelixUtils.FormatDecimal(result.Order.Pricing.ShipmentVatRate))),
                    new XElement("Cost",
                        new XAttribute("Type", "Handling"),
                        new XAttribute("Price", LannelixUtils.FormatDecimal(result.Order.Pricing.HandlingPrice)),
                        new XAttribute("PriceWODiscount", LannelixUtils.FormatDecimal(handlingPriceWODiscount)),
                        new XAttribute("VatRate", LannelixUtils.FormatDecimal(result.Order.Pricing.HandlingVatRate))),
                    new XElement("Cost",
                        new XAttribute("Type", "StartUp"),
                        new XAttribute("Price", LannelixUtils.FormatDecimal(result.Order.Pricing.StartupPrice)),
                        new XAttribute("PriceWODiscount", LannelixUtils.FormatDecimal(startUpPriceWODiscount)),
                        new XAttribute("VatRate", LannelixUtils.FormatDecimal(result.Order.Pricing.StartupVatRate))),
                    new XElement("Total", 
                        LannelixUtils.FormatDecimal(result.Order.Pricing.TotalPrice)),
                    new XElement("TotalWOVat",
                        LannelixUtils.FormatDecimal(totalPriceWOVat)),
                    new XElement("TotalWODiscount",
                        LannelixUtils.FormatDecimal(totalPriceWODiscount)),
                    vatTotals);

                // Advantages are appended to the pricing element; a failure here is logged and the
                // element is still stored without the remaining advantages. A null advantage code
                // gives empty element text.
                try
                {
                    if (result.Order.AppliedAdvantages != null)
                    {
                        foreach (var advantage in result.Order.AppliedAdvantages)
                        {
                            orderPricingElement.Add(new XElement("OrderAdvantage",
                                new XAttribute("AdvantageType", advantage.AdvantageType),
                                new XAttribute("AdvantageAmount", LannelixUtils.FormatDecimal(advantage.Amount)),
                                advantage.Code ?? ""));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(this, LoggerInformation.Info).Error(ex);
                }

                // The pricing element is stored as a string; a non-empty value is what stops
                // VerifyOrderPreProcessParameters from pricing the order again.
                order.LannelixOrderPricingElement = orderPricingElement.ToString();
                order.LannelixPromotionCodeErrorMessage = result.Order.PromotionCodeErrorMessage;
                // The promotion element is written only when the result has an applied promotion;
                // otherwise the order keeps whatever value it already had.
                if (result.Order.AppliedPromotion != null)
                {
                    order.LannelixOrderPromotionElement = new XElement("OrderPromotion", 
                        new XElement("PromotionName", result.Order.AppliedPromotion.Name),
                        new XElement("PromotionID", result.Order.AppliedPromotion.PromotionId),
                        new XElement("PromotionDescription", result.Order.AppliedPromotion.Description),
                        new XElement("PromotionCode", result.Order.AppliedPromotion.PromotionCode),
                        new XElement("CampaignType", result.Order.AppliedPromotion.CampaignType),
                        new XElement("Campaign", result.Order.AppliedPromotion.Campaign),
                        new XElement("InvoicingMethod", result.Order.AppliedPromotion.InvoicingMethod),
                        new XElement("Target", result.Order.AppliedPromotion.Target)).ToString();
                }
            }
        }

        /// <summary>
        /// Returns the first summary whose product uses a channel of this profile with the same
        /// product code, ignoring case, and exactly the same quantity and page count; null when
        /// none matches.
        /// </summary>
        private OrderLineSummary FindLine(string productCode, int quantity, int variableQuantity, IList<OrderLineSummary> lines)
        {
            foreach (var line in lines)
            {
                var outputChannel = line.Product.DefaultOutputProfileChannel as LannelixOutputProfileChannel;
                if (outputChannel != null && outputChannel.ProductCode.Equals(productCode, StringComparison.OrdinalIgnoreCase) && 
                    line.Quantity == quantity && line.NumberOfPages == variableQuantity)
                {
                    return line;
                }
            }
            return null;
        }

        /// <summary>
        /// Overwrites both drop-off IDs only when the dealer number is non-empty and the lookup
        /// succeeds; otherwise the current IDs, including ones entered by hand, stay unchanged. The
        /// assignments go through the property setters, so both raise their change notifications.
        /// </summary>
        private void UpdateDropOffPointsIDs()
        {
            string dropOffID;
            string dropOffPointPartnerID;
            if (string.IsNullOrEmpty(DealerNumber) == false && LannelixUtils.TryGetDropOffIDByDealerNumber(DealerNumber, out dropOffID, out dropOffPointPartnerID))
            {
                DropOffPointID = dropOffID;
                DropOffPointPartnerID = dropOffPointPartnerID;
            }
        }
    }
}
