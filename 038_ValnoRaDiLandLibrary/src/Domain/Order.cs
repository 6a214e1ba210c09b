using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A customer's order: its lines, the envelopes they are processed in, the end user's details
    /// and the totals. Its files live in a folder of the repository's Orders directory.
    /// </summary>
    public class Order : DomainObject, IProtectable
    {
        public enum CancelAllPrinterQueueDocumentsMode
        {
            CancelIfPaymentWasned,
            PrintedDocumentsOnly
        }

        private readonly Lazy<DirectoryInfoEx> lazyDirectory;

        public Order(Session session)
            : base(session)
        {
            lazyDirectory = new Lazy<DirectoryInfoEx>(() => DiLandRepository.Current.GetLocalOrExternalDirectory(
                DiLandRepository.Current.OrdersDirectory, x => x.OrdersDirectory, this.DirectoryName, true));
        }

        #region Properties

        public string AddressElement
        {
            get { return GetPropertyValue<string>("AddressElement"); }
            set { SetPropertyValue("AddressElement", value); }
        }

        public bool ANTS
        {
            get { return GetPropertyValue<bool>("ANTS"); }
            set { SetPropertyValue("ANTS", value); }
        }

        [Association]
        public Customer Customer
        {
            get { return GetPropertyValue<Customer>("Customer"); }
            set { SetPropertyValue("Customer", value); }
        }

        public string DailyNumber
        {
            get { return GetPropertyValue<string>("DailyNumber"); }
            set { SetPropertyValue("DailyNumber", value); }
        }

        [Indexed]
        public DateTime Date
        {
            get { return GetPropertyValue<DateTime>("Date"); }
            set { SetPropertyValue("Date", value); }
        }

        public DirectoryInfoEx Directory { get { return lazyDirectory.Value; } }

        public string DirectoryName
        {
            get { return GetPropertyValue<string>("DirectoryName"); }
            set { SetPropertyValue("DirectoryName", value); }
        }

        /// <summary>
        /// The number as the end user knows it: the number the order came with, else its own.
        /// </summary>
        public string DisplayedNumber
        {
            get { return RawNumber.HasContent() ? RawNumber : Convert.ToString(Number, CultureInfo.InvariantCulture); }
        }

        public string EndUserAddressLine1
        {
            get { return GetPropertyValue<string>("EndUserAddressLine1"); }
            set { SetPropertyValue("EndUserAddressLine1", value); }
        }

        public string EndUserAddressLine2
        {
            get { return GetPropertyValue<string>("EndUserAddressLine2"); }
            set { SetPropertyValue("EndUserAddressLine2", value); }
        }

        public string EndUserCard
        {
            get { return GetPropertyValue<string>("EndUserCard"); }
            set { SetPropertyValue("EndUserCard", value); }
        }

        public string EndUserCity
        {
            get { return GetPropertyValue<string>("EndUserCity"); }
            set { SetPropertyValue("EndUserCity", value); }
        }

        public string EndUserCountryCode
        {
            get { return GetPropertyValue<string>("EndUserCountryCode"); }
            set { SetPropertyValue("EndUserCountryCode", value); }
        }

        public string EndUserCounty
        {
            get { return GetPropertyValue<string>("EndUserCounty"); }
            set { SetPropertyValue("EndUserCounty", value); }
        }

        public string EndUserEmail
        {
            get { return GetPropertyValue<string>("EndUserEmail"); }
            set { SetPropertyValue("EndUserEmail", value); }
        }

        public bool AgreeToReceiveEmailMarketing
        {
            get { return GetPropertyValue<bool>("AgreeToReceiveEmailMarketing"); }
            set { SetPropertyValue("AgreeToReceiveEmailMarketing", value); }
        }

        public string EndUserName
        {
            get { return GetPropertyValue<string>("EndUserName"); }
            set { SetPropertyValue("EndUserName", value); }
        }

        public string EndUserPhone
        {
            get { return GetPropertyValue<string>("EndUserPhone"); }
            set { SetPropertyValue("EndUserPhone", value); }
        }

        public string EndUserPostCode
        {
            get { return GetPropertyValue<string>("EndUserPostCode"); }
            set { SetPropertyValue("EndUserPostCode", value); }
        }

        public string EndUserRoomNumber
        {
            get { return GetPropertyValue<string>("EndUserRoomNumber"); }
            set { SetPropertyValue("EndUserRoomNumber", value); }
        }

        [Association, Aggregated]
        public XPCollection<OrderEnvelope> Envelopes
        {
            get { return GetCollection<OrderEnvelope>("Envelopes"); }
        }

        public string ExternalOrderNumber
        {
            get { return GetPropertyValue<string>("ExternalOrderNumber"); }
            set { SetPropertyValue("ExternalOrderNumber", value); }
        }

        public bool FromSolnovex
        {
            get { return GetPropertyValue<bool>("FromSolnovex"); }
            set { SetPropertyValue("FromSolnovex", value); }
        }

        /// <summary>
        /// An order the program makes for itself (a receipt printed as a photo), not a customer's.
        /// </summary>
        public bool IsSystem
        {
            get { return GetPropertyValue<bool>("IsSystem"); }
            set { SetPropertyValue("IsSystem", value); }
        }

        /// <summary>
        /// The photos copied from the customer's device for a backup on disc.
        /// </summary>
        public DirectoryInfoEx DeviceBackupDirectory
        {
            get { return Directory.GetChildDirectory("DeviceBackup"); }
        }

        public DirectoryInfoEx FullImagesDirectory
        {
            get { return Directory.GetChildDirectory("F"); }
        }

        [Association]
        public HomeShippingMethod HomeShippingMethod
        {
            get { return GetPropertyValue<HomeShippingMethod>("HomeShippingMethod"); }
            set { SetPropertyValue("HomeShippingMethod", value); }
        }

        public HomePaymentMethod HomePaymentMethod
        {
            get { return GetPropertyValue<HomePaymentMethod>("HomePaymentMethod"); }
            set { SetPropertyValue("HomePaymentMethod", value); }
        }

        public bool IncludeIndexPrints
        {
            get { return GetPropertyValue<bool>("IncludeIndexPrints"); }
            set { SetPropertyValue("IncludeIndexPrints", value); }
        }

        /// <summary>
        /// With it, index prints are added to the lines as the settings decide, without the end
        /// user having chosen them.
        /// </summary>
        public bool IncludeIndexPrintsDefaultMode
        {
            get { return GetPropertyValue<bool>("IncludeIndexPrintsDefaultMode"); }
            set { SetPropertyValue("IncludeIndexPrintsDefaultMode", value); }
        }

        public bool IsDemo
        {
            get { return GetPropertyValue<bool>("IsDemo"); }
            set { SetPropertyValue("IsDemo", value); }
        }

        public bool IsFromSelvaLor
        {
            get { return OrderSource == OrderSource.SelvaLor; }
        }

        /// <summary>
        /// For an order that came from SelvaLor: its number, end user and customer, a line each;
        /// null for any other order.
        /// </summary>
        public string GetSelvaLorDetails()
        {
            if (!IsFromSelvaLor)
                return null;
            return string.Join(Environment.NewLine, new[] { DisplayedNumber, EndUserName, EndUserEmail, EndUserPhone, CustomerReplicationId }.Where(x => !string.IsNullOrEmpty(x)));
        }

        public bool IsRightToLeftCulture
        {
            get { return GetPropertyValue<bool>("IsRightToLeftCulture"); }
            set { SetPropertyValue("IsRightToLeftCulture", value); }
        }

        [Association, Aggregated]
        public XPCollection<OrderLine> Lines
        {
            get { return GetCollection<OrderLine>("Lines"); }
        }

        public string MediaInput
        {
            get { return GetPropertyValue<string>("MediaInput"); }
            set { SetPropertyValue("MediaInput", value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string Notes
        {
            get { return GetPropertyValue<string>("Notes"); }
            set { SetPropertyValue("Notes", value); }
        }

        [Indexed]
        public int Number
        {
            get { return GetPropertyValue<int>("Number"); }
            set { SetPropertyValue("Number", value); }
        }

        /// <summary>
        /// The order number, followed by the envelope numbers when the order has envelopes.
        /// </summary>
        public string NumberOrEnvelope
        {
            get
            {
                var envelopes = Envelopes.OrderBy(x => x.Position).Select(x => x.Number).Where(x => x.HasContent()).ToList();
                return envelopes.Count == 0 ? DisplayedNumber : DisplayedNumber + " (" + String.Join(", ", envelopes) + ")";
            }
        }

        public bool OnlinePassport
        {
            get { return GetPropertyValue<bool>("OnlinePassport"); }
            set { SetPropertyValue("OnlinePassport", value); }
        }

        [NonPersistent]
        public TimeSpan OperationDuration
        {
            get { return TimeSpan.FromSeconds(OperationDurationInSeconds); }
            set { OperationDurationInSeconds = value.TotalSeconds; }
        }

        [Persistent("OperationDurationInSeconds")]
        private double OperationDurationInSeconds
        {
            get { return GetPropertyValue<double>("OperationDurationInSeconds"); }
            set { SetPropertyValue("OperationDurationInSeconds", value); }
        }

        public string OperatorCode
        {
            get { return GetPropertyValue<string>("OperatorCode"); }
            set { SetPropertyValue("OperatorCode", value); }
        }

        public string OperatorName
        {
            get { return GetPropertyValue<string>("OperatorName"); }
            set { SetPropertyValue("OperatorName", value); }
        }

        [Association, Aggregated]
        public XPCollection<OrderProductPrice> OrderProductPrices
        {
            get { return GetCollection<OrderProductPrice>("OrderProductPrices"); }
        }

        public string OrderSeparatorDescription
        {
            get { return GetPropertyValue<string>("OrderSeparatorDescription"); }
            set { SetPropertyValue("OrderSeparatorDescription", value); }
        }

        public OrderSource OrderSource
        {
            get { return GetPropertyValue<OrderSource>("OrderSource"); }
            set { SetPropertyValue("OrderSource", value); }
        }

        /// <summary>
        /// Set when the composition of a page ran out of memory, so that the next attempts work
        /// with less memory.
        /// </summary>
        public bool OutOfMemoryException
        {
            get { return GetPropertyValue<bool>("OutOfMemoryException"); }
            set { SetPropertyValue("OutOfMemoryException", value); }
        }

        public PhotoSource PhotoSource
        {
            get { return GetPropertyValue<PhotoSource>("PhotoSource"); }
            set { SetPropertyValue("PhotoSource", value); }
        }

        public decimal Price
        {
            get { return GetPropertyValue<decimal>("Price"); }
            set { SetPropertyValue("Price", value); }
        }

        [Association]
        public PriceList PriceList
        {
            get { return GetPropertyValue<PriceList>("PriceList"); }
            set { SetPropertyValue("PriceList", value); }
        }

        public decimal PriceWithoutVat
        {
            get { return Price - VatAmount; }
        }

        public bool PriorityOrder
        {
            get { return GetPropertyValue<bool>("PriorityOrder"); }
            set { SetPropertyValue("PriorityOrder", value); }
        }

        /// <summary>
        /// The end user's name as it can stand in a file or folder name.
        /// </summary>
        public string PurgedEndUserName
        {
            get { return PathUtils.GetStrongPurgedFileName(EndUserName.OrDefault("")); }
        }

        /// <summary>
        /// The number the order came with when it is not a plain number.
        /// </summary>
        public string RawNumber
        {
            get { return GetPropertyValue<string>("RawNumber"); }
            set { SetPropertyValue("RawNumber", value); }
        }

        public bool SendPassportPhotosViaEmail
        {
            get { return GetPropertyValue<bool>("SendPassportPhotosViaEmail"); }
            set { SetPropertyValue("SendPassportPhotosViaEmail", value); }
        }

        [Association]
        public ShippingMethod ShippingMethod
        {
            get { return GetPropertyValue<ShippingMethod>("ShippingMethod"); }
            set { SetPropertyValue("ShippingMethod", value); }
        }

        public string ShopCode
        {
            get { return GetPropertyValue<string>("ShopCode"); }
            set { SetPropertyValue("ShopCode", value); }
        }

        [Indexed]
        public OrderStatus Status
        {
            get { return GetPropertyValue<OrderStatus>("Status"); }
            set { SetPropertyValue("Status", value); }
        }

        public decimal VatAmount
        {
            get { return GetPropertyValue<decimal>("VatAmount"); }
            set { SetPropertyValue("VatAmount", value); }
        }


        // Kept among the custom properties (one column for all of them).

        public string AlviVikOneImageFlexyImageRefId
        {
            get { return GetCustomPropertyValue<string>("AlviVikOneImageFlexyImageRefId"); }
            set { SetCustomPropertyValue("AlviVikOneImageFlexyImageRefId", value); }
        }

        public int ArchiveType
        {
            get { return GetCustomPropertyValue<int>("ArchiveType"); }
            set { SetCustomPropertyValue("ArchiveType", value); }
        }

        public string Barcode
        {
            get { return GetCustomPropertyValue<string>("Barcode"); }
            set { SetCustomPropertyValue("Barcode", value); }
        }

        public string BarcodeForSearch
        {
            get { return GetCustomPropertyValue<string>("BarcodeForSearch"); }
            set { SetCustomPropertyValue("BarcodeForSearch", value); }
        }

        /// <summary>
        /// Null until the end user or the output profile decided it.
        /// </summary>
        public bool? CanSplitBetweenPrinters
        {
            get { return GetCustomPropertyValue<bool?>("CanSplitBetweenPrinters"); }
            set { SetCustomPropertyValue("CanSplitBetweenPrinters", value); }
        }

        public string CustomerReplicationId
        {
            get { return GetCustomPropertyValue<string>("CustomerReplicationId"); }
            set { SetCustomPropertyValue("CustomerReplicationId", value); }
        }

        /// <summary>
        /// Completed once every line has been printed.
        /// </summary>
        public OrderDryLabStatus DryLabStatus
        {
            get { return Lines.All(x => x.DryLabStatus == ValnoRa.DiLand.Library.Domain.DryLabStatus.Processed) ? OrderDryLabStatus.Completed : OrderDryLabStatus.Processing; }
        }

        public string EndUserAddressLine3
        {
            get { return GetCustomPropertyValue<string>("EndUserAddressLine3"); }
            set { SetCustomPropertyValue("EndUserAddressLine3", value); }
        }

        public string EndUserFirstName
        {
            get { return GetCustomPropertyValue<string>("EndUserFirstName"); }
            set { SetCustomPropertyValue("EndUserFirstName", value); }
        }

        public string EndUserLastName
        {
            get { return GetCustomPropertyValue<string>("EndUserLastName"); }
            set { SetCustomPropertyValue("EndUserLastName", value); }
        }

        /// <summary>
        /// The end user's signature, as the kiosk saves it in the order's folder.
        /// </summary>
        public FileInfoEx EndUserSignatureFile
        {
            get { return Directory.GetChildFile("Signature.png"); }
        }

        public string EndUserTitle
        {
            get { return GetCustomPropertyValue<string>("EndUserTitle"); }
            set { SetCustomPropertyValue("EndUserTitle", value); }
        }

        public string EventId
        {
            get { return GetCustomPropertyValue<string>("EventId"); }
            set { SetCustomPropertyValue("EventId", value); }
        }

        public string EventNumberingManualFolder
        {
            get { return GetCustomPropertyValue<string>("EventNumberingManualFolder"); }
            set { SetCustomPropertyValue("EventNumberingManualFolder", value); }
        }

        public bool ExpressShippingMethod
        {
            get { return GetCustomPropertyValue<bool>("ExpressShippingMethod"); }
            set { SetCustomPropertyValue("ExpressShippingMethod", value); }
        }

        [NonPersistent]
        public bool HasErrorInUpdateOrderProductPrices { get; set; }

        public string IndexPrintTitle
        {
            get { return GetCustomPropertyValue<string>("IndexPrintTitle"); }
            set { SetCustomPropertyValue("IndexPrintTitle", value); }
        }

        /// <summary>
        /// Whether Process has run: the order is Completed and each line with an output channel is
        /// in an envelope (an imported order, or one left to pay at the counter, is Completed
        /// before that; a line without a channel gets no envelope).
        /// </summary>
        public bool IsProcessed
        {
            get { return Status == OrderStatus.Completed && Lines.All(x => x.OrderEnvelope != null || x.OutputProfileChannel == null); }
        }

        public bool IsSolnovexStatusUpdatedOnTheServer
        {
            get { return GetCustomPropertyValue<bool>("IsSolnovexStatusUpdatedOnTheServer"); }
            set { SetCustomPropertyValue("IsSolnovexStatusUpdatedOnTheServer", value); }
        }

        public string LannelixOrderPricingElement
        {
            get { return GetCustomPropertyValue<string>("LannelixOrderPricingElement"); }
            set { SetCustomPropertyValue("LannelixOrderPricingElement", value); }
        }

        public string LannelixOrderPromotionElement
        {
            get { return GetCustomPropertyValue<string>("LannelixOrderPromotionElement"); }
            set { SetCustomPropertyValue("LannelixOrderPromotionElement", value); }
        }

        public string LannelixPromotionCodeErrorMessage
        {
            get { return GetCustomPropertyValue<string>("LannelixPromotionCodeErrorMessage"); }
            set { SetCustomPropertyValue("LannelixPromotionCodeErrorMessage", value); }
        }

        public decimal OriginalOrderPrice
        {
            get { return GetCustomPropertyValue<decimal>("OriginalOrderPrice"); }
            set { SetCustomPropertyValue("OriginalOrderPrice", value); }
        }

        public decimal OriginalPrice
        {
            get { return GetCustomPropertyValue<decimal>("OriginalPrice"); }
            set { SetCustomPropertyValue("OriginalPrice", value); }
        }

        public PaperType PartialMattePaperType
        {
            get { return GetCustomPropertyValue<PaperType>("PartialMattePaperType"); }
            set { SetCustomPropertyValue("PartialMattePaperType", value); }
        }

        public decimal PartialPaymentAmount
        {
            get { return GetCustomPropertyValue<decimal>("PartialPaymentAmount"); }
            set { SetCustomPropertyValue("PartialPaymentAmount", value); }
        }

        public OrderPaymentStatus PaymentStatus
        {
            get { return GetCustomPropertyValue<OrderPaymentStatus>("PaymentStatus"); }
            set { SetCustomPropertyValue("PaymentStatus", value); }
        }

        public bool PayWithCreditCardOnSLServer
        {
            get { return GetCustomPropertyValue<bool>("PayWithCreditCardOnSLServer"); }
            set { SetCustomPropertyValue("PayWithCreditCardOnSLServer", value); }
        }

        public bool PaidByCreditCard
        {
            get { return GetCustomPropertyValue<bool>("PaidByCreditCard"); }
            set { SetCustomPropertyValue("PaidByCreditCard", value); }
        }

        /// <summary>
        /// The total the customer gets back when printing ends with fewer prints than were paid.
        /// </summary>
        public decimal RefundAmount
        {
            get { return GetCustomPropertyValue<decimal>("RefundAmount"); }
            set { SetCustomPropertyValue("RefundAmount", value); }
        }

        /// <summary>
        /// An archived order is kept for reference only: the operator screens do not change it.
        /// </summary>
        public bool IsArchived
        {
            get { return GetCustomPropertyValue<bool>("IsArchived"); }
            set { SetCustomPropertyValue("IsArchived", value); }
        }

        public void AddPaidCash(decimal amount, string device)
        {
            PaidCashes.Add(new OrderPaidCash(Session) { Amount = amount, Device = device });
        }

        /// <summary>
        /// True when the text is part of the order's number, barcode or end user's name, phone or
        /// e-mail, whatever the case.
        /// </summary>
        public bool AcceptFullTextSearch(string text)
        {
            return new[] { Number.ToString(), Barcode, EndUserName, EndUserPhone, EndUserEmail }
                .Any(x => x != null && x.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public bool PrintOrderSeparatorPages
        {
            get { return GetCustomPropertyValue<bool>("PrintOrderSeparatorPages"); }
            set { SetCustomPropertyValue("PrintOrderSeparatorPages", value); }
        }

        public string PromotionalCode
        {
            get { return GetCustomPropertyValue<string>("PromotionalCode"); }
            set { SetCustomPropertyValue("PromotionalCode", value); }
        }

        public string SendPassportPhotosViaEmailPassword
        {
            get { return GetCustomPropertyValue<string>("SendPassportPhotosViaEmailPassword"); }
            set { SetCustomPropertyValue("SendPassportPhotosViaEmailPassword", value); }
        }

        public string SolnovexBarcode
        {
            get { return GetCustomPropertyValue<string>("SolnovexBarcode"); }
            set { SetCustomPropertyValue("SolnovexBarcode", value); }
        }

        public string SolnovexOrderID
        {
            get { return GetCustomPropertyValue<string>("SolnovexOrderID"); }
            set { SetCustomPropertyValue("SolnovexOrderID", value); }
        }

        public bool SolnovexPaid
        {
            get { return GetCustomPropertyValue<bool>("SolnovexPaid"); }
            set { SetCustomPropertyValue("SolnovexPaid", value); }
        }

        public string SolnovexPassword
        {
            get { return GetCustomPropertyValue<string>("SolnovexPassword"); }
            set { SetCustomPropertyValue("SolnovexPassword", value); }
        }

        /// <summary>
        /// The names of the products of the order's lines.
        /// </summary>
        public string Products
        {
            get { return string.Join(", ", Lines.Where(x => x.Product != null).Select(x => x.Product.NameInCentimetersOrInches).Distinct()); }
        }

        public string SolnovexProducts
        {
            get { return GetCustomPropertyValue<string>("SolnovexProducts"); }
            set { SetCustomPropertyValue("SolnovexProducts", value); }
        }

        public decimal SolnovexSubTotal
        {
            get { return GetCustomPropertyValue<decimal>("SolnovexSubTotal"); }
            set { SetCustomPropertyValue("SolnovexSubTotal", value); }
        }

        public decimal SolnovexTotal
        {
            get { return GetCustomPropertyValue<decimal>("SolnovexTotal"); }
            set { SetCustomPropertyValue("SolnovexTotal", value); }
        }

        public string SuggestedEnvelopeNumber
        {
            get { return GetCustomPropertyValue<string>("SuggestedEnvelopeNumber"); }
            set { SetCustomPropertyValue("SuggestedEnvelopeNumber", value); }
        }

        /// <summary>
        /// The operator's tags, joined by ", ".
        /// </summary>
        public string Tags
        {
            get { return GetCustomPropertyValue<string>("Tags"); }
            set { SetCustomPropertyValue("Tags", value); }
        }

        public bool UKePassport
        {
            get { return GetCustomPropertyValue<bool>("UKePassport"); }
            set { SetCustomPropertyValue("UKePassport", value); }
        }

        public string UnlockCode
        {
            get { return GetCustomPropertyValue<string>("UnlockCode"); }
            set { SetCustomPropertyValue("UnlockCode", value); }
        }

        public string UserLanguage
        {
            get { return GetCustomPropertyValue<string>("UserLanguage"); }
            set { SetCustomPropertyValue("UserLanguage", value); }
        }

        public bool GetDeviceBackupOnDisc
        {
            get { return GetCustomPropertyValue<bool>("GetDeviceBackupOnDisc"); }
            set { SetCustomPropertyValue("GetDeviceBackupOnDisc", value); }
        }

        /// <summary>
        /// Index prints as one line of the settings' index print product holding copies of the
        /// images of the print lines.
        /// </summary>
        public bool IncludeIndexPrintsFixedProductMode
        {
            get { return GetCustomPropertyValue<bool>("IncludeIndexPrintsFixedProductMode"); }
            set { SetCustomPropertyValue("IncludeIndexPrintsFixedProductMode", value); }
        }

        public string MuseumModeExtendedUserId
        {
            get { return GetCustomPropertyValue<string>("MuseumModeExtendedUserId"); }
            set { SetCustomPropertyValue("MuseumModeExtendedUserId", value); }
        }

        public string MuseumModeShortUserId
        {
            get { return GetCustomPropertyValue<string>("MuseumModeShortUserId"); }
            set { SetCustomPropertyValue("MuseumModeShortUserId", value); }
        }

        /// <summary>
        /// The museum visitor's folder of the day, set when the order's folders are prepared.
        /// </summary>
        [NonPersistent]
        public DirectoryInfoEx MuseumModeExportOrderDirectory { get; set; }

        /// <summary>
        /// The totals of the order summary when the lines were last created.
        /// </summary>
        public decimal OrderSummaryPrice
        {
            get { return GetCustomPropertyValue<decimal>("OrderSummaryPrice"); }
            set { SetCustomPropertyValue("OrderSummaryPrice", value); }
        }

        public decimal FixFeeForMinimumPrice
        {
            get { return GetCustomPropertyValue<decimal>("FixFeeForMinimumPrice"); }
            set { SetCustomPropertyValue("FixFeeForMinimumPrice", value); }
        }

        public decimal PaymentFee
        {
            get { return GetCustomPropertyValue<decimal>("PaymentFee"); }
            set { SetCustomPropertyValue("PaymentFee", value); }
        }

        public decimal ShippingFee
        {
            get { return GetCustomPropertyValue<decimal>("ShippingFee"); }
            set { SetCustomPropertyValue("ShippingFee", value); }
        }

        [Association]
        public XPCollection<OrderPaidCash> PaidCashes
        {
            get { return GetCollection<OrderPaidCash>("PaidCashes"); }
        }

        /// <summary>
        /// The lines that print photos: those that are no fee, archive or index print line.
        /// </summary>
        public IEnumerable<OrderLine> PrintLines
        {
            get { return Lines.Where(x => x.SpecialType == OrderLineSpecialType.Normal); }
        }

        /// <summary>
        /// Photos the order downloads for its previews (web, social networks, the phone app).
        /// </summary>
        public DirectoryInfoEx PreviewImagesDirectory
        {
            get { return Directory.GetChildDirectory("Preview"); }
        }

        /// <summary>
        /// The order's burn folders lie in the repository's Burns directory under the order's
        /// date (yyyy-MM-dd, the only one its purge keeps): Temp gathers the files, Discs holds
        /// one folder per disc, Backup what is burnt to a folder.
        /// </summary>
        public DirectoryInfoEx BurnTempDirectory
        {
            get { return BurnsDirectory.GetChildDirectory("Temp"); }
        }

        public DirectoryInfoEx BurnDirectory
        {
            get { return BurnsDirectory.GetChildDirectory("Discs"); }
        }

        public DirectoryInfoEx BurnBackupDirectory
        {
            get { return BurnsDirectory.GetChildDirectory("Backup"); }
        }

        private DirectoryInfoEx BurnsDirectory
        {
            get { return DiLandRepository.Current.BurnsDirectory.GetChildDirectory(Date.ToString("yyyy-MM-dd")).GetChildDirectory(DirectoryName); }
        }

        /// <summary>
        /// The change the payment machine gave back for this order.
        /// </summary>
        public decimal CashbackAmount
        {
            get { return GetCustomPropertyValue<decimal>("CashbackAmount"); }
            set { SetCustomPropertyValue("CashbackAmount", value); }
        }

        /// <summary>
        /// The address the customer typed to get the receipt of the order as a VAT ticket.
        /// </summary>
        public string EmailForTicket
        {
            get { return GetCustomPropertyValue<string>("EmailForTicket"); }
            set { SetCustomPropertyValue("EmailForTicket", value); }
        }

        /// <summary>
        /// When the customer ended the order and it was processed (or left waiting).
        /// </summary>
        public DateTime EndOperationDateTime
        {
            get { return GetCustomPropertyValue<DateTime>("EndOperationDateTime"); }
            set { SetCustomPropertyValue("EndOperationDateTime", value); }
        }

        /// <summary>
        /// The transaction the payment service knows the order's payment by.
        /// </summary>
        public string PaymentTransactionId
        {
            get { return GetCustomPropertyValue<string>("PaymentTransactionId"); }
            set { SetCustomPropertyValue("PaymentTransactionId", value); }
        }

        /// <summary>
        /// An amount the customer pays on top of the lines (the kiosk service chosen).
        /// </summary>
        public decimal AdditionalPrice
        {
            get { return GetCustomPropertyValue<decimal>("AdditionalPrice", 0m); }
            set { SetCustomPropertyValue("AdditionalPrice", value); }
        }

        /// <summary>
        /// The latest delivery date the output profiles expect for the order's lines.
        /// </summary>
        public DateTime ExpectedDeliveryDate
        {
            get { return GetCustomPropertyValue<DateTime>("ExpectedDeliveryDate", DateTime.MinValue); }
            set { SetCustomPropertyValue("ExpectedDeliveryDate", value); }
        }

        /// <summary>
        /// How the order was paid ("Operator", "CreditCard", "Stripe", ...).
        /// </summary>
        public string PaymentType
        {
            get { return GetCustomPropertyValue<string>("PaymentType"); }
            set { SetCustomPropertyValue("PaymentType", value); }
        }

        public string SendReceiptByEmailAddress
        {
            get { return GetCustomPropertyValue<string>("SendReceiptByEmailAddress"); }
            set { SetCustomPropertyValue("SendReceiptByEmailAddress", value); }
        }

        /// <summary>
        /// The receipt sent by e-mail, in HTML, as the kiosk stored it; else one made here: the
        /// shop's logo (the embedded image cid:Logo.png@1), the order's number and date, a row per
        /// product line and the total.
        /// </summary>
        public string SendReceiptByEmailBody
        {
            set { SetCustomPropertyValue("SendReceiptByEmailBody", value); }
            get
            {
                var stored = GetCustomPropertyValue<string>("SendReceiptByEmailBody");
                if (stored.HasContent())
                    return stored;
                var rows = Lines.Where(x => x.Product != null).OrderBy(x => x.Position).Select(x => string.Format(
                    "<tr><td>{0}</td><td>{1}</td><td>{2:C}</td></tr>", System.Net.WebUtility.HtmlEncode(x.Product.Name), x.Quantity, x.Price));
                return string.Format("<html><body><img src=\"cid:Logo.png@1\"/><p>{0} - {1}</p><table>{2}</table><p>{3:C}</p></body></html>",
                    DisplayedNumber, Date, string.Concat(rows), Price);
            }
        }

        public bool SupportsPrintingProgress
        {
            get { return Lines.Any(x => x.SupportsPrintingProgress); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// False when a line is sent to an output profile channel that is not available now.
        /// </summary>
        public bool AreAllUsedChannelsAvailable()
        {
            return Lines.Where(x => x.OutputProfileChannel != null).All(x => x.OutputProfileChannel.IsAvailable());
        }

        /// <summary>
        /// The archive price of each line whose passport photos go on USB, the biometric price
        /// for products with biometric data.
        /// </summary>
        public decimal GetArchivePassportOnUsbTotalPrice()
        {
            var settings = Settings.GetSettings(Session);
            return Lines.Where(x => x.ArchivePassportPhotosOnUsb && x.Product != null)
                .Sum(x => x.Product.SupportsPassportPhotosBiometricData ? settings.ArchiveBioPassportPhotosOnUsbPrice : settings.ArchivePassportPhotosOnUsbPrice);
        }

        /// <summary>
        /// The e-mail price of each passport photo line, the biometric price for products with
        /// biometric data.
        /// </summary>
        public decimal GetSendPassportPhotosViaEmailTotalPrice()
        {
            var settings = Settings.GetSettings(Session);
            return Lines.Where(x => x.Product != null && x.Product.IsPassportPhoto)
                .Sum(x => x.Product.SupportsPassportPhotosBiometricData ? settings.SendBioPassportPhotosViaEmailPrice : settings.SendPassportPhotosViaEmailPrice);
        }

        /// <summary>
        /// The country and document of the first line that has them, else empty.
        /// </summary>
        public string GetInternationalPassportPhotosParamsDesc()
        {
            return Lines.Select(x => x.GetInternationalPassportPhotosParamsDesc()).FirstOrDefault(x => x.Length > 0) ?? string.Empty;
        }

        /// <summary>
        /// Takes out of the printer queue the documents of this order that still have pages to
        /// print. CancelIfPaymentWasned also trashes the order when nothing was paid for it.
        /// </summary>
        public void CancelAllPrinterQueueDocuments(CancelAllPrinterQueueDocumentsMode mode)
        {
            using (var uow = new UnitOfWork())
            {
                var order = uow.GetObjectByKey<Order>(Oid);
                foreach (var doc in order.Lines.SelectMany(x => x.PrinterQueueDocuments).Where(x => x.GetPagesToPrint().Count > 0).ToList())
                    doc.Delete();

                if (mode == CancelAllPrinterQueueDocumentsMode.CancelIfPaymentWasned
                    && order.PaymentStatus == OrderPaymentStatus.NotPaid && !order.PaidByCreditCard && order.PaidCashes.Count == 0)
                {
                    order.Status = OrderStatus.Trashed;
                }

                uow.CommitChanges();
            }
        }

        /// <summary>
        /// Removes and deletes the product lines not yet in an envelope that have no image left.
        /// </summary>
        public void PurgeEmptyLines()
        {
            foreach (var line in Lines.Where(x => x.Product != null && x.OrderEnvelope == null && x.Images.Count == 0).ToList())
            {
                Lines.Remove(line);
                line.Delete();
            }
        }

        /// <summary>
        /// A completed order may be archived (and purged) once none of its envelopes is still
        /// waiting to be processed.
        /// </summary>
        public bool CanArchive()
        {
            return Status != OrderStatus.Completed || Envelopes.All(x => x.Status != OrderEnvelopeStatus.Created);
        }

        public void EnsureBarcode()
        {
            if (!Barcode.HasContent())
            {
                Barcode = GeneratedBarcode.GenerateRandomBarcode(null);
                BarcodeForSearch = Barcode;
            }
        }

        /// <summary>
        /// Gives the order its number (once) and the date it got it.
        /// </summary>
        public void GenerateOrderNumberAndInfo()
        {
            if (Number == 0)
            {
                Number = DomainHelper.GenerateNewOrderNumber();
                Date = DateTime.Now;
            }
        }

        public OrderLine GetExistingOrderLineBy(Product product, PaperType paperType)
        {
            return Lines.FirstOrDefault(x => x.Product == product && x.PaperType == paperType);
        }

        /// <summary>
        /// The fix fees of the output profiles the channels print on, each fee once.
        /// </summary>
        public static decimal GetOutputProfilesFee(Order order, IEnumerable<OutputProfileChannel> channels)
        {
            var codes = channels.Where(x => x != null && x.OutputProfile != null).SelectMany(x => x.OutputProfile.GetOutputProfileFixFees().Keys).Distinct().ToArray();
            return OutputProfileFixFee.GetTotalFixFeeByCodes(codes);
        }

        /// <summary>
        /// The fixed fees the output profiles add to the envelopes.
        /// </summary>
        public decimal GetOutputProfilesFee()
        {
            return Envelopes.Sum(x => x.FixFee);
        }

        /// <summary>
        /// The order's values that templates show.
        /// </summary>
        public IDictionary<string, object> GetTemplateTags()
        {
            return new Dictionary<string, object>
            {
                { "OrderNumber", DisplayedNumber },
                { "DailyNumber", DailyNumber },
                { "Date", Date },
                { "EndUserName", EndUserName },
                { "EndUserEmail", EndUserEmail },
                { "EndUserPhone", EndUserPhone },
                { "ShopCode", ShopCode },
                { "Price", Price }
            };
        }

        /// <summary>
        /// The end user's photos of the order, each once, for a line that has none of its own.
        /// </summary>
        public IEnumerable<OrderLineImage> GetUpsellImages()
        {
            return Lines.OrderBy(x => x.Position).SelectMany(x => x.Images.OrderBy(y => y.Position))
                .GroupBy(x => x.OriginalName, StringComparer.OrdinalIgnoreCase).Select(x => x.First());
        }

        public void SetOnlinePassportData(string name, object value)
        {
            SetCustomPropertyValue("OnlinePassport" + name, value);
        }

        /// <summary>
        /// The code the online passport service gave the order's photo.
        /// </summary>
        public void SetOnlinePassportPhotoResult(string code)
        {
            SetCustomPropertyValue("OnlinePassportPhotoResult", code);
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.Status = OrderStatus.Created;
            this.Date = DateTime.Now;
            this.DirectoryName = PathUtils.CreateDirectoryName();
        }

        public string GetMessageOnReceipt()
        {
            // The message of the first envelope whose output profile has one.
            return Envelopes.OrderBy(x => x.Position).Where(x => x.OutputProfile != null)
                .Select(x => x.OutputProfile.MessageOnReceipt).FirstOrDefault(x => x.HasContent());
        }

        /// <summary>
        /// The service fee of the order: the largest one among its receipt lines.
        /// </summary>
        public decimal GetServiceFee()
        {
            decimal result = 0;
            foreach (var line in Lines.Where(x => x.IsReceiptLine && x.Product != null))
            {
                result = Math.Max(result, line.GetSingleOrderLineSummary("en").ServiceFee);
            }
            return result;
        }

        /// <summary>
        /// Raised when an order has been processed, with the order.
        /// </summary>
        public static event EventHandler<DomainObjectEventArgs> OrderProcessed;

        /// <summary>
        /// The sale for the Kis machine's financial statistics: number, date, amount and lines.
        /// </summary>
        public XElement GetKisTransactionElement()
        {
            return new XElement("Transaction",
                new XAttribute("Number", Number),
                new XAttribute("Date", Date.ToString("s", CultureInfo.InvariantCulture)),
                new XAttribute("Amount", Price.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Lines", Lines.Count));
        }

        /// <summary>
        /// The order for the kiosk's web API.
        /// </summary>
        public XElement ToApiNode()
        {
            return new XElement("Order",
                new XAttribute("Oid", Oid),
                new XAttribute("Number", Number),
                new XAttribute("Date", Date.ToString("s", CultureInfo.InvariantCulture)),
                new XAttribute("Status", Status),
                new XAttribute("EndUserName", EndUserName ?? string.Empty),
                new XAttribute("Price", Price.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Puts every line that is not yet in an envelope into one, then brings the totals up to
        /// date and marks the order completed.
        /// </summary>
        public void Process()
        {
            foreach (var line in Lines.OrderBy(x => x.Position).ToList())
            {
                if (line.OrderEnvelope == null && line.OutputProfileChannel != null)
                {
                    Process(line);
                }
            }
            this.Status = OrderStatus.Completed;
            UpdatePrice();
            var orderProcessed = OrderProcessed;
            if (orderProcessed != null)
            {
                orderProcessed(this, new DomainObjectEventArgs(this));
            }
        }

        /// <summary>
        /// Puts the line into an envelope of this order: an existing one of the same output profile
        /// whose lines may share it with this one, else a new one numbered by the profile.
        /// </summary>
        public void Process(OrderLine line)
        {
            OutputProfile outputProfile = line.OutputProfileChannel.OutputProfile;
            OrderEnvelope envelope = Envelopes.FirstOrDefault(x => x.OutputProfile == outputProfile && x.Status == OrderEnvelopeStatus.Created
                && x.OrderLinesInThisEnvelope.All(y => outputProfile.CanExistInTheSameOrderEnvelope(y, line)));
            if (envelope == null)
            {
                envelope = new OrderEnvelope(Session)
                {
                    OutputProfile = outputProfile,
                    Position = Envelopes.Count + 1,
                    Number = outputProfile.GetEnvelopeNumber(DomainHelper.GenerateEnvelopeNumbers(1).Dequeue())
                };
                Envelopes.Add(envelope);
            }
            line.OrderEnvelope = envelope;
            envelope.OrderLinesInThisEnvelope.Add(line);
            envelope.UpdatePrice();
        }

        public void Protect()
        {
            Directory.FullName.ProtectOrUnprotect(true);
        }

        /// <summary>
        /// Orders still being created are left untouched, trashed ones are unprotected, the others
        /// are protected.
        /// </summary>
        public void ProtectOrUnprotectByStatus()
        {
            if (Status == OrderStatus.Created || Status == OrderStatus.Draft)
            {
                return;
            }
            if (Status == OrderStatus.Trashed)
            {
                Unprotect();
                return;
            }
            Protect();
        }

        /// <summary>
        /// Refreshes the printing state of the lines, reading them again first when asked.
        /// </summary>
        public void RefreshDryLabStatus(bool reload)
        {
            foreach (var line in Lines)
            {
                line.RefreshDryLabStatus(reload);
            }
        }

        /// <summary>
        /// The reduced copy of a full image, made for previews.
        /// </summary>
        public FileInfoEx TEMP_GetReducedFile(string fileName)
        {
            return Directory.GetChildDirectory("R").GetChildFile(fileName);
        }

        /// <summary>
        /// The order's receipt: its numbers, end user, totals, unlock barcode and code and, per envelope,
        /// its lines.
        /// </summary>
        public string ToReceiptElement(string language)
        {
            var vatRates = new Dictionary<decimal, decimal>();
            foreach (var envelope in Envelopes)
            {
                foreach (var vat in envelope.GetVatRateLines())
                {
                    vatRates[vat.Key] = (vatRates.ContainsKey(vat.Key) ? vatRates[vat.Key] : 0) + vat.Value;
                }
            }
            var result = new XElement("Order",
                new XAttribute("DailyNumber", DailyNumber.OrDefault("")),
                new XAttribute("Number", DisplayedNumber),
                new XAttribute("Date", Date),
                new XAttribute("EndUserName", EndUserName.OrDefault("")),
                new XAttribute("EndUserPhone", EndUserPhone.OrDefault("")),
                new XAttribute("EndUserEmail", EndUserEmail.OrDefault("")),
                new XAttribute("EndUserCard", EndUserCard.OrDefault("")),
                new XAttribute("EndUserRoomNumber", EndUserRoomNumber.OrDefault("")),
                new XAttribute("VatAmount", VatAmount),
                new XAttribute("PriceWithoutVat", PriceWithoutVat),
                new XAttribute("Price", Price),
                new XAttribute("Notes", Notes.OrDefault("")),
                new XAttribute("HomeShippingMethod", HomeShippingMethod != null ? HomeShippingMethod.Code.OrDefault(HomeShippingMethod.Name) : string.Empty),
                new XAttribute("HomePaymentMethod", HomePaymentMethod != HomePaymentMethod.None ? HomePaymentMethod.ToString() : string.Empty),
                new XAttribute("Address", AddressElement.OrDefault("")),
                new XAttribute("ShopCode", ShopCode.OrDefault("")),
                new XAttribute("Barcode", Barcode.OrDefault("")),
                new XAttribute("UnlockCode", UnlockCode.OrDefault("")),
                new XAttribute("SolnovexBarcode", SolnovexBarcode.OrDefault("")),
                new XElement("VatRates", vatRates.Select(x => new XElement("VatRate", new XAttribute("VatRate", x.Key), new XAttribute("VatAmount", x.Value)))),
                new XElement("Envelopes", Envelopes.OrderBy(x => x.Position).Select(x => x.ToReceiptElement(language))));
            return result.ToString();
        }

        public void Unprotect()
        {
            Directory.FullName.ProtectOrUnprotect(false);
        }

        /// <summary>
        /// Brings the envelopes' totals up to date and sums them with the lines that are in no
        /// envelope.
        /// </summary>
        public void UpdatePrice()
        {
            decimal price = 0, vatAmount = 0;
            foreach (var envelope in Envelopes)
            {
                envelope.UpdatePrice();
                price += envelope.Price;
                vatAmount += envelope.VatAmount;
            }
            foreach (var line in Lines.Where(x => x.OrderEnvelope == null))
            {
                line.UpdatePrice();
                price += line.Price;
                vatAmount += line.VatAmount;
            }
            Price = price;
            VatAmount = vatAmount;
        }

        /// <summary>
        /// Adds the ticket line: one ticket page of the settings' ticket product printed on the
        /// channel, copies times. RenderTicketOrderPage draws the page.
        /// </summary>
        public void AddTicketOrderPage(int copies, OutputProfileChannel channel)
        {
            var line = new OrderLine(Session)
            {
                Product = Settings.GetSettings(Session).TicketProduct,
                OutputProfileChannel = channel,
                SpecialType = OrderLineSpecialType.Ticket,
                Position = Lines.Count + 1
            };
            line.Pages.Add(new OrderPage(Session) { SpecialType = OrderPageSpecialType.Ticket, Quantity = copies, Position = 1 });
            Lines.Add(line);
        }

        /// <summary>
        /// Writes the order, its lines and pages to the log, for the step that called it.
        /// </summary>
        public void DumpToLog(string caller, Exception exception = null)
        {
            var text = new System.Text.StringBuilder();
            text.AppendFormat("{0}: order {1} ({2}), status {3}, price {4}", caller, Oid, DisplayedNumber, Status, Price).AppendLine();
            foreach (var line in Lines.OrderBy(x => x.Position))
            {
                text.AppendFormat("  line {0}: {1}, {2}, {3} pages, {4} images, channel {5}", line.Position, line.Product != null ? line.Product.Name : "-",
                    line.SpecialType, line.Pages.Count, line.Images.Count, line.OutputProfileChannel != null ? line.OutputProfileChannel.Name : "-").AppendLine();
            }
            ValnoRa.Base.Logging.LogManager.GenericLogger.Info(text.ToString(), null, exception);
        }

        /// <summary>
        /// A new order to edit a processed one again: the same end user and product lines (with
        /// their pages and images) in a folder of its own holding a copy of this order's files,
        /// not yet numbered and in no envelope.
        /// </summary>
        public Order Duplicate()
        {
            var result = (Order)Clone(false);
            result.Status = OrderStatus.Created;
            result.Number = 0;
            result.Date = DateTime.Now;
            result.DirectoryName = PathUtils.CreateDirectoryName();
            foreach (var line in Lines.Where(x => x.Product != null && x.SpecialType == OrderLineSpecialType.Normal).OrderBy(x => x.Position))
            {
                var copy = (OrderLine)line.Clone(true);
                copy.OrderEnvelope = null;
                result.Lines.Add(copy);
            }
            if (Directory.Exists)
            {
                Directory.CopyTo(result.Directory.FullName);
            }
            return result;
        }

        public IEnumerable<OutputProfileChannel> GetUsedOutputProfileChannels()
        {
            return Lines.Where(x => x.OutputProfileChannel != null).Select(x => x.OutputProfileChannel).Distinct().ToList();
        }

        public IEnumerable<OutputProfile> GetUsedOutputProfiles()
        {
            return GetUsedOutputProfileChannels().Select(x => x.OutputProfile).Distinct().ToList();
        }

        public ICollection<int> GetUsedOutputProfileKeys()
        {
            return GetUsedOutputProfiles().Select(x => x.Oid).ToList();
        }

        /// <summary>
        /// True when every line is printed by a local printer (and there is at least one).
        /// </summary>
        public bool IsLocalPrintOnly()
        {
            var outputProfiles = GetUsedOutputProfiles().ToList();
            return outputProfiles.Count > 0 && outputProfiles.All(x => x.IsLocalPrinter);
        }

        /// <summary>
        /// Draws the ticket page added by AddTicketOrderPage from the XAML layout.
        /// </summary>
        public void RenderTicketOrderPage(string ticketXamlFile, Components.ReceiptParameters parameters, string receiptLanguage)
        {
            var page = Lines.Where(x => x.SpecialType == OrderLineSpecialType.Ticket).SelectMany(x => x.Pages).First(x => x.SpecialType == OrderPageSpecialType.Ticket);
            page.ComposedFile.Parent.Require();
            RenderTicketOrderPageToFile(ticketXamlFile, parameters, receiptLanguage, page.ComposedFile.FullName, page.OrderLine.OutputProfileChannel);
        }

        /// <summary>
        /// Draws the order's ticket from the XAML layout into a JPEG file, at the size and
        /// resolution of the ticket product's default channel.
        /// </summary>
        public void RenderTicketOrderPageToFile(string ticketXamlFile, Components.ReceiptParameters parameters, string receiptLanguage, string file)
        {
            RenderTicketOrderPageToFile(ticketXamlFile, parameters, receiptLanguage, file, DomainHelper.GetDefaultTicketChannel(Session));
        }

        private void RenderTicketOrderPageToFile(string ticketXamlFile, Components.ReceiptParameters parameters, string receiptLanguage, string file, OutputProfileChannel channel)
        {
            var size = new System.Windows.Size(channel.PageWidth, channel.PageHeight);
            var visual = new Utils.OrderPageTicketCreator(this, ticketXamlFile, size, parameters, receiptLanguage).GetResult();
            visual.Measure(size);
            visual.Arrange(new System.Windows.Rect(size));
            visual.UpdateLayout();
            visual.SaveToFile(channel.DpiX, channel.DpiY, file);
        }

        #endregion
    }
}
