/*
 * Defines the model interfaces through which the application reaches the IO board, logger,
 * telemetry, services controller, payment, printer, Bluetooth, Wi-Fi and Moneygram layers, along
 * with the delegates their events use. Each interface extends IModelBase, so each model also
 * exposes Initialize and Ping. The payment, printer and Wi-Fi models report results through events
 * rather than return values. The payment model uses int sessions and double amounts, while the
 * payment service contract uses ulong sessions and its callbacks report ulong amounts, so a
 * payment model implementation has to convert between them.
 */
namespace SelbeDor.Model
{
    /// <summary>
    /// Takes no arguments, so subscribers to MediaDoorOpened or MediaDoorClosed learn only which
    /// event fired.
    /// </summary>
    public delegate void OnMediaDoorActionHandler();

    // IO Board manager model
    public interface IModelIOBoardManager : IModelBase
    {
        event OnMediaDoorActionHandler MediaDoorOpened;
        event OnMediaDoorActionHandler MediaDoorClosed;
        bool IsAvailable();
        void Close();
        void EnableUSBDevice(int device, bool enable);
        void PulsePhotoCounter(int number);
        void OpenMediaDoor();
        void CloseMediaDoor();
        void StartDecurlingSystem();
        void StopDecurlingSystem();
    }

    // Logger model
    public interface IModelLogger : IModelBase
    {
        /// <summary>
        /// Criticity uses the logger proxy's ELogCriticity enum, so callers depend on that proxy
        /// type directly.
        /// </summary>
        void Write(string sender, string message, ProxyServiceLogger.ELogCriticity criticity);
    }

    // Telemetry model
    public interface IModelTelemetry : IModelBase
    {
        void Pause();
        void Resume();
    }

    // Services controller model
    public interface IModelServicesController : IModelBase
    {
        void ReloadAllServices();
        bool IsServiceLoaded(int serviceId);
    }

    /// <summary>
    /// Reduces payment status to two values; NOK is 0, so an unassigned field or
    /// default(EModelPaymentStatus) reads as NOK.
    /// </summary>
    public enum EModelPaymentStatus
    {
        NOK = 0,
        OK = 1
    };

    public delegate void OnModelPaymentStatusChangedHandler(EModelPaymentStatus newStatus);
    /// <summary>
    /// Here the session is an int, the device type an enum and the amount a double, whereas the
    /// service callback delivers a ulong session, a string device type and a ulong amount, so the
    /// model has to map each one before raising the event.
    /// </summary>
    public delegate void OnModelPaymentOnMoneyInsertedHandler(int session, LanleDor.EPaymentDeviceType deviceType, double amount);
    public delegate void OnModelPaymentOnMoneyCashedBackHandler(int session, LanleDor.EPaymentDeviceType deviceType, double amount);
    public delegate void PaymentFinishedHandler(bool cashbackDone);

    // Payment model
    public interface IModelPayment : IModelBase
    {
        event OnModelPaymentStatusChangedHandler OnModelPaymentStatusChangedEvent;
        event OnModelPaymentOnMoneyInsertedHandler OnModelPaymentOnMoneyInsertedEvent;
        event OnModelPaymentOnMoneyCashedBackHandler OnModelPaymentOnMoneyCashedBackEvent;
        double MoneyAlreadyInserted { set; get; }
        int CurrentSession { get; set; }

        void Cleanup();
        /// <summary>
        /// When a caller goes through IModelPayment, the maintenanceMode default comes from this
        /// declaration at the call site, whatever default an implementation declares; the refund
        /// default of SuspendSessionSync works the same way.
        /// </summary>
        bool OpenSession(int sessionId, double amount, bool maintenanceMode = false);
        bool CloseSession(out bool receiptBeenPrinted);
        bool SuspendSessionSync(bool refund = false);
        bool ResumeSession(double amount);
        bool ResumeSessionWithoutCreditCard(double amount);
        bool IsPaymentSuspended();
        bool Cashback(double amount);
        bool Refund(double amount);
        System.Collections.Generic.List<ServicePaymentManagement.Contract.EPaymentType> GetPaymentTypes();
        /// <summary>
        /// Returns the contract's full EPaymentStatus, unlike OnModelPaymentStatusChangedEvent,
        /// which reports only EModelPaymentStatus OK or NOK.
        /// </summary>
        ServicePaymentManagement.Contract.EPaymentStatus GetStatus(out double insertedAmount);
        System.Collections.Generic.List<ServicePaymentManagement.Contract.EPaymentType> GetConfiguredPaymentType();
        bool GetSupportedAmount(out double minAmount, out double maxAmount);
        bool GetCashbackSupportedAmount(out double minAmount, out double maxAmount);
        bool IsCashbackAvailable();
        double GetMoneyAlreadyInserted();
        void ResetMoneyAlreadyInserted();
        bool IsSessionClosed();
        void PaymentSetLanguage(string language);
    }

    // Printing model
    public delegate void PrintingFinishedHandler(bool error);

    public interface IModelPrinter : IModelBase
    {
        /// <summary>
        /// Carries only an error flag, so handlers cannot tell from the event which job or printer
        /// it concerns.
        /// </summary>
        event PrintingFinishedHandler OnPrintingFinishedEvent;

        void ResizeImageForPrinter(string imagePath, string outputBMPImagePath, int printerImagePixelWidth, int printerImagePixelHeight);
        void PrintImageList(System.Collections.Generic.List<string> imageToPrintList);
        void PrintImagePath(string imagePath, int quantity);
        void PrintMultipleImages(string[] imagesPath, int quantityByImage);
        int GetRenderDelay();
        int GetRemainingPaper(string printerFormat);
        bool IsAvailable();
        string GetStatusMessage();
        void CloseSession();
        bool CanPrint(string printerFormat);
        System.Collections.Generic.List<LanleDor.Printer> GetPrinters();
        /// <summary>
        /// Keyed by the same Guid job identifiers that CancelJob and GetJobStatus take.
        /// </summary>
        System.Collections.Generic.Dictionary<System.Guid, ProductPrintInfos> JobsList { get; }
        void Print(System.Collections.Generic.List<LanleDor.PrintJob> jobs);
        void CancelJob(System.Guid jobId);
        void CancelAllJobs();
        CommonPrinter.EJobStatus GetJobStatus(System.Guid jobId);
        /// <summary>
        /// Two overloads accept the printer identifier either as a Guid or as a string.
        /// </summary>
        CommonPrinter.EPrinterStatus GetPrinterStatus(System.Guid printerGUID);
        CommonPrinter.EPrinterStatus GetPrinterStatus(string printerGUID);
    }

    // Bluetooth model
    public interface IModelBluetooth : IModelBase
    {
        void Start();
        void Stop();
        string GetPinCode();
        string GetName();
        string GetHotFolderPath();
        void UpdateName();
    }

    // Wifi model
    public delegate void OnWifiFinishedHandler(bool error);

    public interface IModelWifiManagement : IModelBase
    {
        /// <summary>
        /// Both events share OnWifiFinishedHandler, so start and stop outcomes arrive with the same
        /// single error flag.
        /// </summary>
        event OnWifiFinishedHandler OnWifiStartedEvent;
        event OnWifiFinishedHandler OnWifiStoppedEvent;
        string GetSmartphoneApplicationName(string osName);
        string GetSmartphoneApplicationQRCode(string osName);
        string GetSmartphoneApplicationLogo(string osName);
        System.Collections.Generic.List<LanleDor.LanguageInfos> GetSmartphonesApplicationsList(string smartphoneType);
        bool ApplyOnMachine(System.Collections.Generic.Dictionary<string, object> data);
        string GetSSID();
        string GetHotFolderPath();
        bool SetSSID(string networkSSID);
        void Start();
        void Stop();
    }

    // Moneygram model
    public interface IModelMoneygram : IModelBase
    {
        /// <summary>
        /// Uses the standard EventHandler pattern with MoneygramEventArgs, unlike the custom
        /// delegates the other models declare.
        /// </summary>
        event System.EventHandler<LanleDor.MoneygramEventArgs> MoneygramFinished;
        bool IsFakeMode { set; get; }
        void Start(bool modeHandicape = false);
        void Stop();
    }
}
