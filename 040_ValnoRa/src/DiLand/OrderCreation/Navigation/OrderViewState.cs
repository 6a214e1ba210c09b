/*
 * Holds the mutable state of one order-creation session: the chosen product and its options, the
 * photo source and photo selections, the order with its XPO unit of work, and payment, device and
 * view flags. Reset returns almost all of this to its starting values. The constructor calls Reset
 * first, so the collections and the unit of work exist before any other member runs;
 * ResetPhotoSource and ResetGalvorioState clear narrower parts. Computed properties and Get
 * methods combine this state with application-wide settings read through DiLandApp.Core to decide
 * which views, steps, limits and payment screens apply. The job processor and a few lists are
 * created only once, in the constructor, so they outlive every Reset.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation
{
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Configuration;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using static ValnoRa.Base.Lang;
    using ValnoRa.Base.Logging;
    using ValnoRa.Base.Workers;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.Products;
    using ValnoRa.DiLand.Library.Jobs;
    using ValnoRa.DiLand.OrderCreation.Helpers;
    using ValnoRa.DiLand.OrderCreation.MediaLoading;
    using ValnoRa.DiLand.OrderCreation.Misc;
    using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewStateParams;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
    using ValnoRa.DiLand.SocialNetworks;
    using ValnoRa.DiLand.WindowsApp;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;

    public class OrderViewState
    {
        /// <summary>
        /// Backing field for EventPhotoContext; Reset clears it directly rather than through the
        /// property.
        /// </summary>
        private EventPhotoContext eventPhotoContext;
        /// <summary>
        /// Per-order-line text fields for the ID photo card graphic, keyed by CurrentOrderLineGuid.
        /// Reset replaces the whole dictionary, so entries never carry over from one order to the
        /// next.
        /// </summary>
        private Dictionary<Guid, Dictionary<string, string>> idPhotoCardGraphicFields;
        /// <summary>
        /// Backing field for Order; the setter unprotects each non-null order assigned to it.
        /// </summary>
        private Order order;


        /// <summary>
        /// Reset runs before the other assignments, because it builds the unit of work and the
        /// collections that later members expect to be non-null.
        /// </summary>
        public OrderViewState()
        {
            // reset empty/initializes object graphes
            this.Reset();

            this.SupportsTimeout = false;
            this.SupportsControlPanel = false;
            this.RegisterMainCommands = false;
            this.CancelStrategy = CancelStrategy.CancelOrder;
            this.NewTaskStrategy = NewTaskStrategy.StartInCurrentTab;

            this.TransferOrdersParams = new TransferOrdersParams();

            this.LocManager = new ValnoRa.ZenmeNix.OrderCreation.Navigation.LocManager();

            this.SlideshowMonitorId = -1;

            this.IsSoftwareActivated = false;

            this.ProcessedEnvelopeNumbers = new List<string>();

            // The job processor is created and started only here, never in Reset, so one
            // background thread serves every order for the lifetime of this object. It runs in a
            // single-threaded apartment at above-normal priority, which lets jobs use components
            // that need an STA thread.
            JobProcessor = new JobProcessor();
            JobProcessor.ThreadPriority = ThreadPriority.AboveNormal;
            JobProcessor.ApartmentState = ApartmentState.STA;
            JobProcessor.Start();

            // Like ProcessedEnvelopeNumbers, this list is created only here, so Reset does not
            // clear it; only the two disable methods clear it.
            this.KisMediaIndexesEnabled = new List<int>();
        }

        /// <summary>
        /// Reset invokes each of these actions once, ignores any exception they throw, and then
        /// replaces the list with an empty one. An action registered during an order therefore runs
        /// exactly once, at the next reset.
        /// </summary>
        public List<Action> ActionsOnReset { get; set; }

        public OrderViewTask AfterFinalMessageViewTask { get; set; }

        public decimal AmountToRefund { get; set; }

        /// <summary>
        /// The end user's answer whether the biometric licence may be activated because a
        /// hardware key is connected.
        /// </summary>
        public bool AutoActivateBioLicenseBecauseHardwareKey { get; set; }

        /// <summary>
        /// The message of a failed automatic activation of the biometric licence; null when none.
        /// </summary>
        public string AutoActivateBioLicenseError { get; set; }

        /// <summary>
        /// Forwards to Order. Without an order, reading gives 0 and writing is silently ignored, so
        /// a value set before an order exists is lost.
        /// </summary>
        public int ArchiveType
        {
            get
            {
                if (Order == null) return 0;
                return Order.ArchiveType;
            }
            set
            {
                if (Order != null) Order.ArchiveType = value;
            }
        }

        /// <summary>
        /// Replaced with an empty dictionary on every Reset, like BioResultHashes.
        /// </summary>
        public Dictionary<PhotoItem, BioResult> BioResult { get; set; }

        public Dictionary<string, BioResult> BioResultHashes { get; set; }

        public FileInfoEx BiosUpdateBatchFile { get; set; }

        /// <summary>
        /// Reset sets this to 1. CalendarYear moves to the next year when the reset happens after
        /// May.
        /// </summary>
        public int CalendarMonth { get; set; }
        public string CalendarMonthStyleId { get; set; }

        public string CalendarRegion { get; set; }

        public string CalendarStyleId { get; set; }

        public int CalendarYear { get; set; }

        /// <summary>
        /// Barcode scans are accepted only on the starting screen state. Any chosen category,
        /// product or media group, a running print, or a scan already taken blocks them; the checks
        /// are independent, so their order does not change the result.
        /// </summary>
        public bool CanAcceptBarcodeScan
        {
            get
            {
                if (Category != null) return false;
                if (Product != null) return false;
                if (MediaGroup != null) return false;
                if (IsPrintingAnOrder) return false;
                if (HasScanABarcode) return false;
                return true;
            }
        }

        /// <summary>
        /// Reset sets this and CanCancelOrder back to true.
        /// </summary>
        public bool CanActivatePreviousView { get; set; }

        public bool CanCancelOrder { get; set; }

        public CancelStrategy CancelStrategy { get; set; }

        public bool CanCloseViews { get; set; }

        public bool CanEnterDisabilityMode { get; set; }

        public PresentationCategory Category { get; set; }

        /// <summary>
        /// Reset creates a new event that starts signalled, so a wait on it does not block until
        /// some step resets the event.
        /// </summary>
        public ManualResetEvent ComposeFirstFlexyPageEvent { get; set; }

        public CompositionCreationMode CompositionCreationMode { get; set; }

        public CompositionPreparationMode CompositionPreparationMode { get; set; }

        public OrderViewTask ControlPanelViewTask { get; set; }
        public int CurrentDisc { get; set; }

        public MediaFilter CurrentFilter { get; set; }

        public int CurrentFlexyPage { get; set; }

        public string CurrentGadgetPreviewCompositionFlexyImageRefId { get; set; }

        public OrderLine CurrentOrderLine { get; set; }
        /// <summary>
        /// Identifies the order line being edited. It filters selected photos and order lines and
        /// keys the ID photo card fields. Reset and ResetGalvorioState set it to Guid.Empty.
        /// </summary>
        public Guid CurrentOrderLineGuid { get; set; }

        public Guid CurrentPhotoToken { get; set; }

        public Brush CurrentProductCategoryBackground { get; set; }

        public string CurrentProductCategoryName { get; set; }

        public string CustomerMonitorId { get; set; }

        /// <summary>
        /// Reset sets this to null on every new order.
        /// </summary>
        public int? DeleteOrderAtEndOid { get; set; }

        public bool DeleteOrderFolderOnCancelOrder { get; set; }
        /// <summary>
        /// This and the other photo-selection collections with private setters are replaced with
        /// new empty lists by ResetPhotoSource. Code that kept a reference to an old list will not
        /// see later selections.
        /// </summary>
        public ICollection<GenericFileMediaItem> DeselectedGenericFiles { get; private set; }
        public ICollection<PhotoItem> DeselectedPhotos { get; private set; }

        public bool Disability { get; set; }

        public Display Display { get; set; }

        /// <summary>
        /// The checks run in order and the first match wins: folded books and coverless quick books
        /// never show the preview; the Brinera licence hides it for every quick book; when the
        /// setting is off only non-flexy products show it; Qualanex hides it for flexy products.
        /// </summary>
        public bool DisplayPreviewCompositionView
        {
            get
            {
                // A Product of null would not be caught by the first two checks, which use is and
                // as; the later checks read Product's members directly.
                if (Product is FoldedBookProduct) return false;
                var quickBookProduct = Product as QuickBookProduct;
                if (quickBookProduct != null && !quickBookProduct.HasCoverPage) return false;
                // Looks for a fixed text inside the licence or application id, which falls back to
                // an empty string when null, so a missing id counts as no match.
                var brineraCustomization = StringUtils.OrDefault(ValnoRa.DiLand.WindowsApp.DiLandApp.Core.SystemSettings.GetLicenseOrApplicationId(), "").Contains("Brinera");
                if (brineraCustomization && Product is QuickBookProduct) return false;
                if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.SystemSettings.DisplayPreviewCompositionView == false) return Product.SupportsFlexy == false;
                if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.SystemSettings.IsQualanex && Product.SupportsFlexy) return false;
                return true;
            }
        }

        public Doc2PrintProduct Doc2PrintProduct { get; set; }

        public string EasyPrintColor { get; set; }

        public string EasyPrintGraphics { get; set; }

        public decimal EasyPrintGraphicsAdditionalUnitPrice { get; set; }

        public string EasyPrintPaper { get; set; }

        public decimal EasyPrintPaperAdditionalUnitPrice { get; set; }

        public string EasyPrintSize { get; set; }

        public MediaItemsControlState EditPhotosState { get; set; }

        public string EmailPhotoSourceDirectoryKey { get; set; }

        public bool EnterInDemoMode { get; set; }

        /// <summary>
        /// Not cached: each read asks DomainHelper for the current event through the present
        /// UnitOfWork, so after Reset it comes from the new unit of work.
        /// </summary>
        public Event Event
        {
            get { return DomainHelper.GetCurrentEvent(UnitOfWork); }
        }

        public DirectoryInfoEx EventNumberingManualFolder { get; set; }

        /// <summary>
        /// Reset clears the field directly, so a setter called here is not involved in that reset.
        /// </summary>
        public EventPhotoContext EventPhotoContext
        {
            get { return eventPhotoContext; }

            set { eventPhotoContext = value; }
        }

        public List<EventPhotoExportProfile> EventPhotoExportProfiles { get; set; }

        public OrderViewTask ExceptionViewTask { get; set; }

        public bool ExpressShippingMethodAlreadySelected { get; set; }

        public PaperMediaType? FilterByPaperMediaType { get; set; }

        public PaperType? FilterByPaperType { get; set; }

        public Product FilterByProduct { get; set; }

        public bool FitOrFillImagesWarningDisplayed { get; set; }

        public SelectFitOrFillResult FitOrFillResult { get; set; }

        public bool FlexyCompositionWasCustomizedByUser { get; set; }

        /// <summary>
        /// Reset replaces both network lists with new empty ones.
        /// </summary>
        public ICollection<string> FoundLocalNetworkComputers { get; private set; }

        public ICollection<string> FoundLocalNetworkComputerSharedFolders { get; private set; }
        public bool HasErrorInUpdateOrderProductPricesMessageDisplayed { get; set; }

        /// <summary>
        /// True only for the two terminal modes below. The mode comes from
        /// GetOrderConfirmationMode, so a per-order selection overrides the global setting.
        /// </summary>
        public bool HasOrderConfirmationModeWithDelayedProcess
        {
            get
            {
                var orderConfirmationMode = GetOrderConfirmationMode();
                if (orderConfirmationMode == OrderConfirmationMode.PayPalTerminal) return true;
                if (orderConfirmationMode == OrderConfirmationMode.ThreePayTerminal) return true;
                return false;
            }
        }

        public bool HasPhotosLoaded
        {
            get
            {
                // Returns "True" if there is a filter, otherwise returns "False".
                return !(CurrentFilter == null);
            }
        }

        public bool HasPictureplix { get; set; }

        public bool HasScanABarcode { get; set; }

        public bool HasToCreateTicket { get; set; }

        public bool HasToExportDataForLocalClients { get; set; }
        public bool HasToRemoveWiaDevice { get; set; }
        public bool HasToRemoveWpdDevice { get; set; }

        public bool HasToUpdateFirmwareOfIxvonoPrinters { get; set; }

        public decimal HomePaymentFee { get; set; }

        public IDPhotoCardGraphic IDPhotoCardGraphic { get; set; }

        public string IDPhotoCardGraphicFrameName { get; set; }

        public bool AlviVikBiometricID { get; set; }

        public bool AlviVikManualID { get; set; }

        /// <summary>
        /// Replaced with an empty list by ResetPhotoSource.
        /// </summary>
        public ICollection<PhotoItem> AlviVikSelectedPhotos { get; private set; }

        public Props InternationalPassportPhotosParams { get; set; }

        /// <summary>
        /// ResetGalvorioState clears this and IsAddingProducts; Reset does not touch either.
        /// </summary>
        public bool IsAddingPhotos { get; set; }

        public bool IsAddingProducts { get; set; }

        public bool IsConfirmedFromDryLabEditPhotos { get; set; }

        public bool IsControlPanelOpened { get; set; }

        public bool IsGoingBackInSelectPhotos { get; set; }
        internal bool IsKioskConnectAppConnectionCodePresent { get; set; }

        public bool IsOutOfOrder { get; set; }

        public bool IsPaymentConfirmed { get; set; }

        public bool IsPrintingAnOrder { get; set; }

        public bool IsProductSelected { get; set; }

        public bool IsSavingForLater { get; set; }

        public bool IsSoftwareActivated { get; set; }

        public bool IsUsingDefaultPrintProduct { get; set; }
        /// <summary>
        /// Created and started once in the constructor; the setter is private, so no other code can
        /// swap the processor.
        /// </summary>
        public JobProcessor JobProcessor { get; private set; }

        public string Language { get; set; }

        public ICollection<EventPhoto> LastCreatedPhotoAcquisitionPhotos { get; set; }

        public Exception LastJobThrownException { get; set; }

        public PhotoItem LastSelectedPhoto { get; set; }

        public ValnoRa.ZenmeNix.OrderCreation.Navigation.LocManager LocManager { get; set; }

        public OperatorKind LoggedOperator { get; set; }

        internal MediaGroup MediaGroup { get; set; }

        public MultiPageGadgetTheme MultiPageGadgetTheme { get; set; }

        public string MuseumModeExtendedUserId { get; set; }

        public OrderViewTask NewOrderTask { get; set; }

        public NewTaskStrategy NewTaskStrategy { get; set; }

        public OrderViewTask NormalFlowViewTask { get; set; }

        public int NumberOfPages { get; set; }
        public int NumberOfSourcesToBurn { get; set; }

        public LanrenexFlexyGraphic LanrenexFlexyGraphic { get; set; }

        public LanrenexFlexyTheme LanrenexFlexyTheme { get; set; }

        public LanrenexGraphic LanrenexGraphic { get; set; }

        public LanrenexTheme LanrenexTheme { get; set; }

        public string OneOrderDirectoryPhotoSourceArchiveDirectory { get; set; }

        public string OneOrderDirectoryPhotoSourceSourceDirectory { get; set; }

        /// <summary>
        /// Assigning a non-null order calls Unprotect on it; assigning null skips that call. Reset
        /// deletes the order's device backup directory before clearing the property.
        /// </summary>
        public Order Order
        {
            get { return order; }

            set
            {
                order = value;
                if (order != null) order.Unprotect();
            }
        }

        public object OrderKey { get; set; }

        public object OrderLineKey { get; set; }

        public bool PaidByCreditCard { get; set; }

        public PaperType PaperType { get; set; }

        public bool PayWithCreditCardOnSLServer { get; set; }

        public Job PendingBurnJob { get; set; }

        public string PhotoAlbumBackground { get; set; }

        public string PhotoAlbumCover { get; set; }

        public string PhotoBookTitle { get; set; }

        public PhotoLoader PhotoLoader { get; set; }

        /// <summary>
        /// Reset replaces this with a new empty list for every order.
        /// </summary>
        public List<PhotoItem> PhotosForComposition { get; private set; }

        public string CalmelioGraphics { get; set; }

        public bool PhotoSourceDirectoryExists { get; set; }



        public string PictureplixProductFormat { get; set; }

        public string PictureplixProductStyle { get; set; }

        public ICollection<PhotoItem> PreviousSessionPhotos { get; private set; }

        /// <summary>
        /// Created only in the constructor, so the processed envelope numbers survive Reset and
        /// build up across orders.
        /// </summary>
        public List<String> ProcessedEnvelopeNumbers { get; private set; }

        public bool ProcessOrderAtEnd { get; set; }

        public Product Product { get; set; }

        public Product3d Product3d { get; set; }

        public Product3dColor Product3dColor { get; set; }

        public Product3dMaterial Product3dMaterial { get; set; }

        public ProductBackground ProductBackground { get; set; }

        public ProductColor ProductColor { get; set; }

        public ProductCover ProductCover { get; set; }

        public ProductBackground ProductCoverBackground { get; set; }

        public string ProductCulture { get; set; }

        public ProductFrame ProductFrame { get; set; }

        public string ProductSingleText { get; set; }

        public ProductSize ProductSize { get; set; }

        public ProductTheme ProductTheme { get; set; }

        public int QuickBookNumberOfPages { get; set; }

        public QuickBookTheme QuickBookTheme { get; set; }

        /// <summary>
        /// Reset replaces this with an empty dictionary, which drops any data keyed by the previous
        /// order's lines.
        /// </summary>
        public Dictionary<OrderLine, List<ReadyToPrintOutputProfileChannel>> ReadyToPrintOutputProfileChannelData { get; private set; }

        public bool RegisterMainCommands { get; set; }

        public DirectoryInfoEx RemovableMediaDirectory { get; set; }

        public double RemovableMediaDirectoryRequiredSpaceInMb { get; set; }

        public bool RequiresCancelConfirmation { get; set; }

        public bool SafeCloseDiscAtEnd { get; set; }

        public DirectoryInfoEx SelectedDirectory { get; set; }

        public ICollection<GenericFileMediaItem> SelectedGenericFiles { get; private set; }

        public IProductPageLayout SelectedLayout { get; set; }

        public string SelectedLocalNetworkComputer { get; set; }

        public string SelectedLocalNetworkComputerSharedFolder { get; set; }

        /// <summary>
        /// Default means no per-order choice; GetOrderConfirmationMode then falls back to the
        /// application setting. Reset restores Default.
        /// </summary>
        public OrderConfirmationMode SelectedOrderConfirmationMode { get; set; }

        public string SelectedPhotoFromGallery { get; set; }

        public ICollection<PhotoItem> SelectedPhotos { get; private set; }

        public MediaItemsControlState SelectPhotosState { get; set; }

        public bool SendReceiptByEmail { get; set; }

        public List<Product> SequenceOfProductSelection { get; set; }

        public ShippingMethod ShippingMethod { get; set; }

        /// <summary>
        /// The ID flags take precedence: a biometric ID shows the steps, and a manual ID hides
        /// them, whatever the product. Otherwise the product must support bio and the bio licence
        /// must be present. An error is logged on every read that finds bio supported but
        /// unlicensed.
        /// </summary>
        public bool ShowBioViewSteps
        {
            get
            {
                if (AlviVikBiometricID) return true;
                if (AlviVikManualID) return false;
                var product = Product;
                var productSupportsBio = product != null && product.SupportsBio;
                if (productSupportsBio)
                {
                    var isLicensed = ValnoRa.DiLand.WindowsApp.DiLandApp.Core.IsBioLicensed;
                    if (!isLicensed) LogManager.GenericLogger.Error("Bio not licensed");
                    return isLicensed;
                }
                return false;
            }
        }

        public bool ShowDoNotApplyCropWarning { get; set; }

        public bool ShowBramerenLabFirstExecutionPrintersConnectedAlert { get; set; }

        /// <summary>
        /// The bio steps win over FaceMatic: whenever ShowBioViewSteps is true this is false. After
        /// that, both the FaceMatic feature and the product's ApplyFaceMatic flag must be on.
        /// </summary>
        public bool ShowFaceMaticViewSteps
        {
            get
            {
                if (ShowBioViewSteps) return false;
                if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Features.FaceMatic == false) return false;
                var product = Product;
                var productSupportsFaceMatic = product != null && product.ApplyFaceMatic;
                return productSupportsFaceMatic && ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Features.FaceMatic;
            }
        }

        public bool ShowFinalQuestions { get; set; }

        public bool ShowIDPhotoCardGraphicViewSteps
        {
            get
            {
                var product = Product;
                return product != null && product.SupportsIDPhotoCardGraphic;
            }
        }

        /// <summary>
        /// Set when HasPictureplix is true or the product is a PictureplixProduct. With a null
        /// product the result depends only on HasPictureplix.
        /// </summary>
        public bool ShowPictureplixViewSteps
        {
            get
            {
                if (HasPictureplix) return true;
                var product = Product;
                return product != null && product is PictureplixProduct;
            }
        }

        public bool ShowPrintToolBar { get; set; }

        public bool ShowPromotionalCodes { get; set; }

        public int SlideshowMonitorId { get; set; }

        public bool Sorted { get; set; }

        public string StepDescription { get; set; }

        public int StepNumber { get; set; }

        public StripePaymentType StripePaymentType { get; set; }

        public string StripeReceiptEmail { get; set; }

        public bool SupportsControlPanel { get; set; }

        public bool SupportsTimeout { get; set; }

        /// <summary>
        /// Reset tries to delete every directory listed here, ignores failures, and then starts a
        /// new empty list.
        /// </summary>
        public List<DirectoryInfoEx> TempDirectories { get; set; }

        public MediaFilter ThisFilter { get; set; }

        /// <summary>
        /// Created once in the constructor; Reset does not replace it.
        /// </summary>
        public TransferOrdersParams TransferOrdersParams { get; private set; }

        public UnitOfWork UnitOfWork { get; set; }

        public string UsbArchiveName { get; set; }

        public bool UseImagesAsBackgrounds { get; set; }

        public bool VerifyOutputProfileVolume { get; set; }

        public ProductFrame VerticalProductFrame { get; set; }

        public List<PhotoItem> ZoomSelectedPhotos { get; private set; }
        internal bool CheckMediaGroupIsConnectedOrDefault { get; set; }

        internal bool DoDeviceBackup { get; set; }

        internal ExportEventPhotosParams ExportEventPhotosParams { get; set; }

        internal bool HasToExportPhotosToClient { get; set; }

        internal bool HasToRestartApplicationAfterFirstExecution { get; set; }

        /// <summary>
        /// Nullable; Reset and ResetGalvorioState set it back to null.
        /// </summary>
        internal bool? HasToSelectTexture { get; set; }

        internal GalvorioOrderType GalvorioOrderType { get; set; }

        internal string GalvorioTextToAdd { get; set; }
        internal ImportEventPhotosParams ImportEventPhotosParams { get; set; }

        /// <summary>
        ///     Store the list of of enabled kis media indices.
        ///     Sometimes that is needed before disable them.
        /// </summary>
        internal List<int> KisMediaIndexesEnabled { get; private set; }

        internal PhotoSources.PhotoSource PhotoSource { get; set; }

        internal PhotoSourceMode PhotoSourceMode { get; set; }

        internal string PhotoStorageAlbumName { get; set; }

        internal string PhotostoragePassword { get; set; }

        internal string PhotoStorageUserName { get; set; }
        internal ProcessEventPhotosParams ProcessEventPhotosParams { get; set; }

        internal RemovableMediaBehaviour RemovableMediaBehaviour { get; set; }

        internal SearchEventPhotosParams SearchEventPhotosParams { get; set; }

        internal bool SelectNoImage { get; set; }

        internal bool SelectTextureOnly { get; set; }


        internal bool ShowEventsPhotoSourceInThisOrder { get; set; }

        internal bool ShowFolders { get; set; }

        internal EventPhotoSearchSchema SlideshowEventPhotoSearchSchema { get; set; }

        internal SocialNetwork SocialNetwork { get; set; }

        internal ICollection<SocialNetworkAlbum> SocialNetworkAlbums { get; set; }

        internal Uri SocialNetworkLoginResultUri { get; set; }

        internal Uri SocialNetworkLoginUri { get; set; }

        internal string SocialNetworkPassword { get; set; }

        internal string SocialNetworkUserName { get; set; }

        /// <summary>
        /// Red-eye correction is on when either of the two correction settings is anything other
        /// than Disabled. A new loader replaces the previous one without stopping it;
        /// ResetPhotoSource is the method that stops and disposes a loader.
        /// </summary>
        public void CreatePhotoLoader()
        {
            var autoRedEyes = false;

            if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Settings.AutoCorrectionMode != AutoRedEyeCorrectionMode.Disabled)
                autoRedEyes = true;
            else
            if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Settings.AutoRedEyeCorrectionMode != AutoRedEyeCorrectionMode.Disabled)
                autoRedEyes = true;

            this.PhotoLoader = new PhotoLoader(autoRedEyes);
        }

        /// <summary>
        /// Returns null when the count fits and a localized message when it does not. A max of 0
        /// means there is no upper limit. Example: copies 1, min 2, max 0 fails the first check and
        /// matches the min-only branch, asking for at least 2. Copies 5, min 2, max 4 exceeds max
        /// and, since min and max differ and min is not 1, gets the min-and-max text.
        /// </summary>
        public string GetCopiesMessage(int copies, int min, int max)
        {
            // no message needs to be displayed if copies matches min/max criteria
            if (copies >= min && max == 0) return null;
            // With an upper limit, copies must lie within min and max, both ends included: copies
            // 4, min 2, max 4 passes.
            if (copies >= min && max > 0 && copies <= max) return null;

            // Every message starts with the ordered count on its own line; the text that follows
            // depends on the limits.
            var message = ValnoRa.Base.Lang.LocManager.GetString("S_Views_SelectPhotos_OrderedCopies", copies) + Environment.NewLine;

            // The branches are tried in order, so min 1 and max 1 get the single-copy text rather
            // than the general equal-limits text.
            if (min == 1 && max == 1) message += ValnoRa.Base.Lang.LocManager.GetString("S_Views_SelectPhotos_SelectOneCopy");
            else
            if (min == max) message += ValnoRa.Base.Lang.LocManager.GetString("S_Views_SelectPhotos_SelectNCopies", min);
            else
            if (min == 1 && max > 0) message += ValnoRa.Base.Lang.LocManager.GetString("S_Views_SelectPhotos_SelectMaxCopies", max);
            else
            if (min > 1 && max == 0) message += ValnoRa.Base.Lang.LocManager.GetString("S_Views_SelectPhotos_SelectMinCopies", min);
            else message += ValnoRa.Base.Lang.LocManager.GetString("S_Views_SelectPhotos_SelectMinAndMaxCopies", min, max);

            return message;
        }

        /// <summary>
        /// Creates an empty field dictionary for the current order line on first use and then keeps
        /// returning that same instance. Changes to the returned dictionary are therefore stored,
        /// and they last until Reset replaces the whole map.
        /// </summary>
        public Dictionary<string, string> GetCurrentIDPhotoCardGraphicFields()
        {
            var key = CurrentOrderLineGuid;
            var dictionary = idPhotoCardGraphicFields;
            if (dictionary.ContainsKey(key) == false) dictionary[key] = new Dictionary<string, string>();
            return dictionary[key];
        }

        /// <summary>
        /// Returns the first line whose guid matches and whose product is the current Product, or
        /// null if none matches. Order must be set before calling.
        /// </summary>
        public OrderLine GetCurrentOrderLine()
        {
            return Order.Lines.FirstOrDefault(x => x.CurrentOrderLineGuid == CurrentOrderLineGuid && x.Product == Product);
        }

        public ICustomerMonitor GetCustomerMonitor()
        {
            return DiLandApp.Core.CustomerMonitorManager.GetCustomerMonitorById(CustomerMonitorId);
        }

        /// <summary>
        ///     Returns an error message about limitations on max/min photos and price.
        /// </summary>
        /// <returns>Localized message or <c>null</c> if there are no problems.</returns>
        public string GetErrorMessageForOrderLimitations()
        {
            // The summary is built once, and all price and quantity checks below use it.
            var orderSummary = OrderSummaryHelper.GetOrderSummary(this);

            var orderMinPrice = DiLandApp.Core.Settings.OrderMinPrice;
            var orderMaxPrice = DiLandApp.Core.Settings.OrderMaxPrice;
            // Each of the three limits applies only when it is greater than zero. The checks run
            // in order and return the first failure, so a price below the minimum is reported even
            // if the print count also exceeds its maximum.
            var orderMaxNumberOfPrints = DiLandApp.Core.Settings.OrderMaxNumberOfPrints;

            // The number of prints is the sum of line quantities, not the count of lines: lines
            // with quantities 3 and 2 give 5.
            var numberOfPrints = orderSummary.Lines.Sum(x => x.Quantity);

            // check min price limitation
            if (orderMinPrice > 0 && orderSummary.Price < orderMinPrice) return LocManager.GetString("S_Views_OrderSummary_OrderMinPrice", orderMinPrice);

            // check max price limitation
            if (orderMaxPrice > 0 && orderSummary.Price > orderMaxPrice) return LocManager.GetString("S_Views_OrderSummary_OrderMaxPrice", orderMaxPrice);

            // check maximum quantity limitation
            if (orderMaxNumberOfPrints > 0 && numberOfPrints > orderMaxNumberOfPrints) return LocManager.GetString("S_Views_OrderSummary_OrderMaxNumberOfPhotos", orderMaxNumberOfPrints);

            var lanleDor = DiLandApp.Core.LanleDor;
            double supportedAmount;
            double maxSupportedAmount;
            // The terminal check applies only when a LanleDor exists and GetSupportedAmount
            // reports success. A max of 0 means there is no upper bound.
            if (lanleDor != null && lanleDor.GetSupportedAmount(out supportedAmount, out maxSupportedAmount))
            {
                var price = (double)orderSummary.Price;
                if (price < supportedAmount || (maxSupportedAmount != 0 && price > maxSupportedAmount))
                {
                    // Both 0 and double.MaxValue count as no maximum and give the min-only text.
                    // Example: supported 5, max 0, price 3 fails as below the minimum. Supported
                    // 0, max 50, price 60 gives the max-only text.
                    if (maxSupportedAmount == 0 || maxSupportedAmount == double.MaxValue) return this.LocManager.GetString("S_KIS_GetSupportedAmount_MinOnly_Error", supportedAmount);

                    if (supportedAmount == 0) return this.LocManager.GetString("S_KIS_GetSupportedAmount_MaxOnly_Error", maxSupportedAmount);

                    return this.LocManager.GetString("S_KIS_GetSupportedAmount_MinAndMax_Error", supportedAmount, maxSupportedAmount);
                }
            }

            return null;
        }

        /// <summary>
        /// The kiosk is out of order only when a LanleDor exists, payment is not configured as
        /// free, and either the terminal is unavailable or it offers no usable payment type.
        /// Without a LanleDor it is never out of order.
        /// </summary>
        public bool GetIsOutOfOrder()
        {
            var lanleDor = DiLandApp.Core.LanleDor;
            if (lanleDor != null)
            {
                if (lanleDor.GetConfiguredFreePayment() == true) return false;

                var isAvailable = lanleDor.IsAvailable();
                if (isAvailable == false)
                {
                    return true;
                }

                var paymentTypes = lanleDor.GetPaymentTypes();
                // The terminal is available and charges money, so the kiosk also counts as out of
                // order when the terminal offers none of the accepted payment types.
                if (IsOutOfOrderByPaymentTypes(paymentTypes)) return true;
            }
            return false;
        }

        public LayoutsProvider GetLayoutsProvider()
        {
            // Layouts depend on both the product and the chosen theme; Product must be set before
            // calling.
            return Product.GetLayoutsProvider(ProductTheme);
        }

        /// <summary>
        /// A per-order selection other than Default wins; otherwise the application-wide setting
        /// decides.
        /// </summary>
        public OrderConfirmationMode GetOrderConfirmationMode()
        {
            if (SelectedOrderConfirmationMode != OrderConfirmationMode.Default) return SelectedOrderConfirmationMode;
            return ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Settings.OrderConfirmationMode;
        }

        /// <summary>
        /// Builds a new context on each call from the current ID photo card graphic and quick book
        /// theme.
        /// </summary>
        public OrderLineContext GetOrderLineContext()
        {
            return new OrderLineContext
            {
                IDPhotoCardGraphic = IDPhotoCardGraphic,
                QuickBookTheme = QuickBookTheme
            };
        }

        /// <summary>
        /// Starts from the print products of the order's price list and photo source, keeps only
        /// those available in the change-product list, and then narrows them by the configured
        /// changing mode. Any mode not handled below returns the unnarrowed list.
        /// </summary>
        public List<Product> GetPrintProductsForChangeProduct()
        {
            var productList = new List<Product>();
            productList.AddRange(ValnoRa.DiLand.Library.Domain.DomainHelper.GetPrintProducts(UnitOfWork, Order.PriceList, Order.PhotoSource));
            productList = productList.Where(x => x.IsAvailableInChangeProductList).ToList();

            var printProductChangingMode = ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Settings.PrintProductChangingMode;
            // can change this product to any product 
            if (printProductChangingMode == PrintProductChangingMode.AllProducts) return productList;

            // can change this product to any product of the same category
            if (printProductChangingMode == PrintProductChangingMode.OnlyProductsInCurrentCategory)
            {
                if (Category != null)
                {
                    // Intersect keeps the order of the category's products and drops duplicates. A
                    // product in the category but not in the available list is left out.
                    var productsInCategory = Category.GetAllChildrenByType<ProductPresentationLink>(false).Select(x => x.Product).ToList();
                    return productsInCategory.Intersect(productList).ToList();
                }
                // no category selected, thus any product can be changed
                return productList;
            }

            // can change this product to products with the same output profile
            if (printProductChangingMode == PrintProductChangingMode.OnlyProductsOfSameOutputProfile)
            {
                // Compares against the output profile of the current product's default channel, so
                // Product and its default channel must be set in this mode.
                var outProf = Product.DefaultOutputProfileChannel.OutputProfile;
                return productList.Where(x => x.DefaultOutputProfileChannel.OutputProfile == outProf).ToList();
            }
            return productList;
        }

        /// <summary>
        /// Always returns a new list, which is empty when no loader exists, so callers can change
        /// it freely.
        /// </summary>
        public List<PhotoItem> GetSelectedPhotoItemsOrEmptyByOrderLine()
        {
            if (PhotoLoader == null) return new List<PhotoItem>();
            var photoItems = PhotoLoader.GetSelectedItems();
            return photoItems.Where(x => x.CurrentOrderLineGuid == CurrentOrderLineGuid).ToList();
        }

        /// <summary>
        /// An iterator: nothing runs until it is enumerated. It yields a single gadget upsell
        /// strategy when LanleDor is supported and nothing otherwise.
        /// </summary>
        public IEnumerable<UpsellStrategy> GetUpsellStrategies()
        {
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                yield return new ProductTypeUpsellStrategy<GadgetProduct>();
            }
        }

        /// <summary>
        /// The checks are ordered from cheapest to most costly, so the order summary is built only
        /// when a payment system exists and the terminal does not report free payment.
        /// </summary>
        public bool HasToDisplayPaymentScreen()
        {
            // don't display it if payment system doesn't exist
            if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.PaymentSystem == null) return false;

            // don't display it if kis says we shouldn't charge the user
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor && DiLandApp.Core.LanleDor.GetConfiguredFreePayment()) return false;

            // if price is zero there is no need to display it
            return OrderSummaryHelper.GetOrderSummary(this).Price > 0;
        }

        /// <summary>
        /// Decides whether a product may be added next to what the order already holds. A product
        /// without a default output profile channel is never shown. When the order has no output
        /// profiles yet, every such product is visible.
        /// </summary>
        public bool IsProductVisibleByCurrentOrderSummary(Product product)
        {
            if (product == null) return false;
            if (product.DefaultOutputProfileChannel == null) return false;

            // When orders may not mix output profile types, the product must match the order on
            // one point only: whether a paper profile is involved. Example: an order with only
            // paper profiles hides a product whose default profile has no paper type.
            if (!DiLandApp.Core.SupportsOrderWithMoreThanOneOutputProfileType)
            {
                var outputProfiles = OrderSummaryHelper.GetUsedOutputProfiles(this);
                if (outputProfiles.Count > 0)
                {
                    var containsPaper = outputProfiles.SelectMany(x => x.GetOutputProfileTypes()).Contains(OutputProfileType.Paper);
                    var productDescriptorProductContainsPaper = product.DefaultOutputProfileChannel.OutputProfile.GetOutputProfileTypes().Contains(OutputProfileType.Paper);
                    if (productDescriptorProductContainsPaper != containsPaper)
                    {
                        return false;
                    }
                }
            }
            else if (!DiLandApp.Core.SupportsOrderWithMoreThanOneOutputProfile)
            {
                var outputProfiles = OrderSummaryHelper.GetUsedOutputProfiles(this);

                if (outputProfiles.Count > 0)
                {
                    var outpProf = product.DefaultOutputProfileChannel.OutputProfile;
                    if (!outputProfiles.Contains(outpProf)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the session to its starting state for a new order; the constructor also calls
        /// it. The photo source is cleared first, which stops any running photo loader before the
        /// unit of work is disposed and recreated.
        /// </summary>
        public void Reset()
        {
            this.ResetPhotoSource();

            this.OneOrderDirectoryPhotoSourceSourceDirectory = null;
            this.OneOrderDirectoryPhotoSourceArchiveDirectory = null;


            this.Product = null;
            this.ProductFrame = null;
            this.VerticalProductFrame = null;
            this.Category = null;

            // A failure while disposing the old unit of work is logged and does not stop the
            // reset, so a new unit of work is still created.
            try
            {
                if (this.UnitOfWork != null) this.UnitOfWork.Dispose();
            }
            catch (Exception ex)
            {
                ValnoRa.DiLand.WindowsApp.DiLandApp.Core.Logger.Error(ex);
            }

            this.PhotoAlbumCover = null;
            this.PhotoAlbumBackground = null;
            this.CalmelioGraphics = null;

            this.UnitOfWork = new UnitOfWork();

            // The new unit of work is preloaded before any code reads domain data through it.
            DomainHelper.PreloadData(this.UnitOfWork);

            this.PhotosForComposition = new List<PhotoItem>();

            this.CurrentOrderLine = null;

            this.ProductTheme = null;

            this.SelectedLayout = null;

            this.ProductBackground = null;
            this.ProductCoverBackground = null;

            this.eventPhotoContext = null;

            this.CanCancelOrder = true;
            this.CanActivatePreviousView = true;
            this.PhotoSource = null;
            this.PhotoSourceMode = PhotoSourceMode.Undefined;
            this.ShowDoNotApplyCropWarning = true;

            // The order's device backup directory is deleted before the order reference is
            // dropped, because afterwards no path to it remains.
            if (this.Order != null)
            {
                this.Order.DeviceBackupDirectory.SafeDelete();
                this.Order = null;
            }

            this.CurrentOrderLine = null;

            this.RemovableMediaDirectory = null;

            this.NumberOfSourcesToBurn = 0;

            this.CurrentDisc = 0;
            this.SafeCloseDiscAtEnd = false;

            this.ShowFolders = false;

            this.ImportEventPhotosParams = new ImportEventPhotosParams();
            this.ExportEventPhotosParams = new ExportEventPhotosParams();
            this.ProcessEventPhotosParams = new ProcessEventPhotosParams();
            this.SearchEventPhotosParams = new SearchEventPhotosParams();

            this.CanCloseViews = false;


            this.LastCreatedPhotoAcquisitionPhotos = new List<EventPhoto>();

            this.HasToExportPhotosToClient = false;

            this.SelectedDirectory = null;

            this.ShowEventsPhotoSourceInThisOrder = true;

            this.LastSelectedPhoto = null;

            this.ReadyToPrintOutputProfileChannelData = new Dictionary<OrderLine, List<ReadyToPrintOutputProfileChannel>>();

            this.SelectedLocalNetworkComputer = null;
            this.SelectedLocalNetworkComputerSharedFolder = null;

            this.FoundLocalNetworkComputers = new List<string>();
            this.FoundLocalNetworkComputerSharedFolders = new List<string>();

            this.PhotoBookTitle = null;
            this.ProductSingleText = null;

            this.IsProductSelected = false;

            this.FitOrFillImagesWarningDisplayed = false;
            this.FitOrFillResult = SelectFitOrFillResult.FitOrFillByProduct;

            this.ProductColor = null;
            this.ProductSize = null;
            this.ProductCover = null;

            this.EasyPrintColor = string.Empty;
            this.EasyPrintSize = string.Empty;
            this.EasyPrintPaper = string.Empty;
            this.EasyPrintPaperAdditionalUnitPrice = 0;
            this.EasyPrintGraphicsAdditionalUnitPrice = 0;
            this.EasyPrintGraphics = string.Empty;

            this.IsGoingBackInSelectPhotos = false;
            this.Sorted = false;

            this.UsbArchiveName = string.Empty;
            this.RemovableMediaDirectoryRequiredSpaceInMb = 0;

            this.MultiPageGadgetTheme = null;

            this.ShippingMethod = null;

            this.QuickBookTheme = null;

            this.UseImagesAsBackgrounds = false;

            this.QuickBookNumberOfPages = 1;

            this.ProcessOrderAtEnd = true;

            this.IsUsingDefaultPrintProduct = false;

            this.DoDeviceBackup = false;

            this.CurrentOrderLineGuid = Guid.Empty;

            this.ShowFinalQuestions = true;
            this.ShowPromotionalCodes = true;

            this.HasErrorInUpdateOrderProductPricesMessageDisplayed = false;

            this.RequiresCancelConfirmation = false;

            this.LanrenexFlexyTheme = null;
            this.LanrenexFlexyGraphic = null;

            this.LanrenexTheme = null;
            this.LanrenexGraphic = null;

            this.CurrentFlexyPage = 0;

            this.DeleteOrderFolderOnCancelOrder = true;
            this.DeleteOrderAtEndOid = null;

            // Calendars start in January. A reset after May targets the next year: a reset in June
            // of year Y gives Y plus 1, while a reset in May gives Y.
            var now = DateTime.Now;
            this.CalendarYear = now.Month > 5 ? now.Year + 1 : now.Year;
            this.CalendarMonth = 1;

            this.ProductCulture = null;

            this.CalendarRegion = null;

            this.LastJobThrownException = null;
            this.IsKioskConnectAppConnectionCodePresent = false;

            this.CanEnterDisabilityMode = false;

            this.AmountToRefund = 0;


            // The payment system, when present, is reset together with the order state.
            if (DiLandApp.Core.PaymentSystem != null) DiLandApp.Core.PaymentSystem.Reset();

            this.CurrentProductCategoryBackground = Brushes.Transparent;
            this.CurrentProductCategoryName = string.Empty;

            this.SequenceOfProductSelection = new List<Product>();
            this.PreviousSessionPhotos = new List<PhotoItem>();

            // A new event that starts signalled, so nothing waiting on the first flexy page blocks
            // until a composition step resets it.
            this.ComposeFirstFlexyPageEvent = new ManualResetEvent(true);

            this.IsSavingForLater = false;

            this.InternationalPassportPhotosParams = null;

            this.FlexyCompositionWasCustomizedByUser = false;

            this.Product3d = null;
            this.Doc2PrintProduct = null;
            this.Product3dMaterial = null;
            this.Product3dColor = null;

            this.IsOutOfOrder = false;
            this.FlexyCompositionWasCustomizedByUser = false;
            this.IsPaymentConfirmed = false;
            // The ticket default depends on LanleDor support, which is read again at every reset.
            this.HasToCreateTicket = true;
            // When the LanleDor is supported no ticket is created by default; otherwise every
            // new order starts with ticket creation on.
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor) this.HasToCreateTicket = false;

            this.ExpressShippingMethodAlreadySelected = false;

            this.HomePaymentFee = 0;

            this.BioResult = new Dictionary<PhotoItem, BioResult>();

            this.CurrentGadgetPreviewCompositionFlexyImageRefId = null;

            this.CalendarStyleId = null;
            this.CalendarMonthStyleId = null;

            this.HasPictureplix = false;
            this.PictureplixProductStyle = null;
            this.PictureplixProductFormat = null;

            // Drops every stored ID photo card field of the previous order.
            this.idPhotoCardGraphicFields = new Dictionary<Guid, Dictionary<string, string>>();

            this.IsPrintingAnOrder = false;
            this.HasScanABarcode = false;

            this.IsConfirmedFromDryLabEditPhotos = false;

            this.SelectNoImage = false;
            this.SelectTextureOnly = false;
            this.HasToSelectTexture = null;

            this.GalvorioOrderType = GalvorioOrderType.PhotoOnly;
            this.GalvorioTextToAdd = string.Empty;

            this.SelectedPhotoFromGallery = null;

            this.AlviVikManualID = false;
            this.AlviVikBiometricID = false;

            this.BioResultHashes = new Dictionary<string, BioResult>();

            this.SelectedOrderConfirmationMode = OrderConfirmationMode.Default;

            this.StripePaymentType = StripePaymentType.NotSelected;
            this.StripeReceiptEmail = string.Empty;

            this.CompositionCreationMode = CompositionCreationMode.Manual;

            // Any order confirmation file left from the previous order is deleted.
            DiLandApp.Core.FileSystemEntries.OrderConfirmationFile.SafeDelete();

            this.BiosUpdateBatchFile = null;

            this.SendReceiptByEmail = false;
            this.EventNumberingManualFolder = null;

            // Registered reset actions run once, here; exceptions are swallowed so one failing
            // action cannot stop the others or the reset. A new list is then started for the next
            // order.
            if (this.ActionsOnReset != null) foreach (Action op in this.ActionsOnReset) { try { op(); } catch { } }
            this.ActionsOnReset = new List<Action>();

            // Temporary directories are deleted on a best-effort basis; failures are ignored and
            // the list is then replaced.
            if (this.TempDirectories != null) foreach (DirectoryInfoEx dir in this.TempDirectories) { try { dir.SafeDelete(); } catch { } }
            this.TempDirectories = new List<DirectoryInfoEx>();

            this.MuseumModeExtendedUserId = string.Empty;
        }

        /// <summary>
        /// Clears the photo source and the product choices for a restart within the same order:
        /// Order and its unit of work stay, but every order line is removed. Order must be
        /// non-null.
        /// </summary>
        public void ResetGalvorioState()
        {
            this.ResetPhotoSource();

            // With this flag set, each line removed from the collection is also deleted in the
            // unit of work instead of only being detached.
            this.Order.Lines.DeleteObjectOnRemove = true;
            // The lines are copied with ToList first, because removing items while enumerating the
            // live collection itself would fail.
            this.Order.Lines.ToList().ForEach(x => this.Order.Lines.Remove(x));

            this.CurrentOrderLine = null;
            this.LastSelectedPhoto = null;

            this.IsProductSelected = false;
            this.ProductColor = null;

            this.CurrentOrderLineGuid = Guid.Empty;
            this.SelectNoImage = false;
            this.SelectTextureOnly = false;
            this.HasToSelectTexture = null;
            this.GalvorioOrderType = GalvorioOrderType.PhotoOnly;
            this.GalvorioTextToAdd = string.Empty;
            this.SelectedPhotoFromGallery = null;

            this.IsAddingPhotos = false;
            this.IsAddingProducts = false;
        }

        /// <summary>
        /// Clears everything tied to the current photo source: view states, filters, the photo
        /// loader, the media group, the social network session and the photo selections. Reset
        /// calls it first and so does ResetGalvorioState.
        /// </summary>
        public void ResetPhotoSource()
        {
            this.EditPhotosState = new MediaItemsControlState();
            this.SelectPhotosState = new MediaItemsControlState();

            this.CurrentFilter = null;

            this.ThisFilter = null;
            this.CurrentFilter = null;

            // The loader is stopped before it is disposed, so no loading work is left running on a
            // disposed object.
            if (this.PhotoLoader != null)
            {
                this.PhotoLoader.Stop();
                this.PhotoLoader.Dispose();
                this.PhotoLoader = null;
            }

            this.CheckMediaGroupIsConnectedOrDefault = false;
            this.MediaGroup = null;

            this.RemovableMediaBehaviour = null;

            this.AlviVikSelectedPhotos = new List<PhotoItem>();
            this.SelectedPhotos = new List<PhotoItem>();
            this.DeselectedPhotos = new List<PhotoItem>();
            this.SelectedGenericFiles = new List<GenericFileMediaItem>();
            this.DeselectedGenericFiles = new List<GenericFileMediaItem>();

            this.ZoomSelectedPhotos = new List<PhotoItem>();

            this.FilterByProduct = null;
            this.FilterByPaperType = null;
            this.FilterByPaperMediaType = null;

            this.SocialNetworkLoginResultUri = null;

            // Logs out of a connected social network before forgetting it, and then clears the
            // stored credentials and albums.
            if (this.SocialNetwork != null)
            {
                this.SocialNetwork.Logout();
                this.SocialNetwork = null;
            }

            this.SocialNetworkUserName = null;
            this.SocialNetworkPassword = null;
            this.SocialNetworkAlbums = null;

            this.HasToRemoveWiaDevice = false;
            this.HasToRemoveWpdDevice = false;

            // The photo source directory is assumed to exist until some step finds otherwise.
            this.PhotoSourceDirectoryExists = true;

            this.PhotoBookTitle = null;
            this.ProductSingleText = null;

            this.EmailPhotoSourceDirectoryKey = null;
        }

        /// <summary>
        /// Returns true when every relevant summary line is free of output profile errors. In demo
        /// mode nothing is checked and the result is always true. A null or empty products or
        /// orderLines filter means no filtering on that dimension. The first line with an error has
        /// its message shown over owner and ends the check with false.
        /// </summary>
        public bool VerifyRemainingPrints(DependencyObject owner, ICollection<Product> products = null, ICollection<OrderLine> orderLines = null)
        {
            if (ValnoRa.DiLand.WindowsApp.DiLandApp.Core.LicensedFeatures.Demo == false)
            {
                var orderSummary = OrderSummaryHelper.GetOrderSummary(this, true);
                foreach (var orderSummaryResultLine in orderSummary.Lines)
                {
                    if (products == null || products.Count <= 0 || products.Contains(orderSummaryResultLine.Product))
                    {
                        if (orderLines != null && orderLines.Count > 0)
                        {
                            // When order lines are given, a summary line is checked only if its
                            // guid belongs to one of them.
                            if (orderLines.Select(x => x.CurrentOrderLineGuid).Contains(orderSummaryResultLine.CurrentOrderLineGuid) == false) continue;
                        }

                        if (orderSummaryResultLine.OutputProfileError.HasContent())
                        {
                            ViewUtils.DisplayLongMessage(owner, orderSummaryResultLine.OutputProfileError);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Disables every Kis media index, not just the tracked ones, and then clears the tracked
        /// list. Each disable is followed by the configured delay, so the call blocks its thread:
        /// three devices mean three delays.
        /// </summary>
        internal void DisableAllKisIODevices()
        {
            var timeout = KisFileHelper.GetDelayAfterDisableIODevice();
            DiLandApp.Core.LanleDorLogger.Info("DisableAllKisIODevices");
            foreach (var deviceId in KisFileHelper.GetAllKisMediaIndexes())
            {
                DiLandApp.Core.LanleDor.DisableIODevice(deviceId);
                Thread.Sleep(timeout);
                DiLandApp.Core.LanleDorLogger.Info("- DisableIODevice", LogParams.Add("DeviceId", deviceId));
            }
            KisMediaIndexesEnabled.Clear();
        }

        /// <summary>
        /// Disables only the indexes tracked as enabled. Distinct makes sure an index recorded
        /// twice is disabled, and waited for, just once. Clearing afterwards means a second call
        /// does nothing.
        /// </summary>
        internal void DisableKisIODevices()
        {
            var timeout = KisFileHelper.GetDelayAfterDisableIODevice();
            DiLandApp.Core.LanleDorLogger.Info("DisableKisIODevices");
            foreach (var deviceId in KisMediaIndexesEnabled.Distinct())
            {
                DiLandApp.Core.LanleDor.DisableIODevice(deviceId);
                Thread.Sleep(timeout);
                DiLandApp.Core.LanleDorLogger.Info("- DisableIODevice", LogParams.Add("DeviceId", deviceId));
            }
            KisMediaIndexesEnabled.Clear();
        }

        /// <summary>
        /// The kiosk counts as out of order when no payment types are reported, or when none of
        /// them is coins, notes or CB. Example: a list with only COINS is usable, while an empty
        /// list is not.
        /// </summary>
        private bool IsOutOfOrderByPaymentTypes(ICollection<LanleDor.EPaymentType> paymentTypes)
        {
            if (paymentTypes == null || paymentTypes.Count == 0) return true;

            var validPaymentTypes = new List<LanleDor.EPaymentType> { LanleDor.EPaymentType.COINS, LanleDor.EPaymentType.NOTES, LanleDor.EPaymentType.CB };
            var amount = paymentTypes.Intersect(validPaymentTypes).Count();
            if (amount == 0) return true;

            return false;
        }
    }
}
