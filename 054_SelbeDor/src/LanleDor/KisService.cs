using System;
using System.Collections.Generic;

namespace LanleDor
{
    /// <summary>
    /// This class represents interface of the KIS (service layer).
    /// It can be used to access KIS methods.
    /// </summary>
    public class LanleDor : ILanleDor
    {
        private readonly DravezaController _kisController;
        private readonly SelbeDor.Model.PaymentConfiguratorModel _paymentConfigurator;
        private SelbeDor.Model.ModelLogger Logger { get; set; }

        #region Control mode variables

        bool _isBluetoothStarted = false;
        bool _isIoDoorOpened = false;
        bool _isWifiStarted = false;

        #endregion

        #region Printing icons variables

        int _numberOfJobToPrint;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public LanleDor()
        {
            // The shared logger is initialized before the controller is created, so anything
            // logged while the controller and its event hookups are being set up can be written.
            Logger = SelbeDor.Model.ModelLogger.Instance;
            Logger.Initialize();
            _kisController = new DravezaController();
            _kisController.StatusChanged += WhenStatusChanged;
            _kisController.MoneyInserted += WhenMoneyInserted;
            _kisController.MoneyCashbacked += WhenMoneyCashedback;
            _kisController.PaymentFinished += WhenPaymentFinished;
            // Job completion is taken from the controller's printer object, so that printer must
            // already exist when the constructor runs.
            _kisController.Printer.JobPrinted += WhenPrinterJobPrinted;
            _kisController.MoneygramFinished += OnMoneygramFinished;
            
            _numberOfJobToPrint = 0;

            // Currency, payment and coin-device settings are served by this configurator model,
            // while machine, network and smartphone settings go through the controller.
            _paymentConfigurator = new SelbeDor.Model.PaymentConfiguratorModel();
        }
        public event EventHandler<KisJobPrintedEventArgs> JobPrinted;
        public event SelbeDor.Model.OnMediaDoorActionHandler MediaDoorClosed;
        public event SelbeDor.Model.OnMediaDoorActionHandler MediaDoorOpened;
        public event EventHandler<KisStatusChangedEventArgs> StatusChanged;
        public event EventHandler<KisMoneyInsertedEventArgs> MoneyInserted;
        public event EventHandler<KisMoneyInsertedEventArgs> MoneyCashedback;
        public event EventHandler PaymentFinished;
        public event EventHandler<MoneygramEventArgs> MoneygramFinished;

        /// <summary>
        /// Some informations about the KIS
        /// </summary>
        /// <returns> All informations regarding the machine to print</returns>
        public LanleDorInformations GetInformations() { return _kisController.GetInformations(); }

        /// <summary>
        /// Check if the KIS is available.
        /// </summary>
        /// <returns>True if the KIS is ready to receive orders</returns>
        public bool IsAvailable() { return _kisController.IsAvailable(); }
        
        /// <summary>
        /// Open the tray used to recover the serie of coins/notes and Moneygram envelopes.
        /// </summary>
        public void OpenIODoor() { 
            // The open state is tracked only in this object, so a repeated call is ignored without
            // reaching the controller. If the controller throws, the flag stays false and a later
            // call tries again.
            if (_isIoDoorOpened) return;

            _kisController.OpenIODoor(); 
            _isIoDoorOpened = true;
        }

        /// <summary>
        /// Close the tray used to recover the serie of coins/notes and Moneygram envelopes.
        /// </summary>
        public void CloseIODoor() { 
            // Closing is skipped unless this object opened the tray itself; a tray opened by any
            // other path is not closed from here.
            if (!_isIoDoorOpened) return;

            _kisController.CloseIODoor();
            _isIoDoorOpened = false;
        }


        /// <summary>
        /// Method that allows an enabling the desired IODevice.
        /// </summary>
        /// <param name="device">The desired device to be enable.</param>
        public void EnableIODevice(int device) { _kisController.EnableIODevice(device); }


        /// <summary>
        /// Method that allows to disable specified device.
        /// </summary>
        /// <param name="device"> Device to Disable.</param>
        public void DisableIODevice(int device) { _kisController.DisableIODevice(device); }

        /// <summary>
        /// Method that disables all the IODevices one after another.
        /// </summary>
        public bool DisableAllIODevices()
        {
            // Devices are addressed by index from 0 to 13 inclusive, one second apart, so this
            // call blocks the caller for about 14 seconds.
            int device = 0;
            while (device < 14)
            {
                try
                {
                    _kisController.DisableIODevice(device);
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception e) { Console.WriteLine(e.ToString()); }
                ++device;
            }
            return true;
        }

        public void StartDecurlingSystem() { _kisController.StartDecurlingSystem(); }
        public void StopDecurlingSystem() { _kisController.StopDecurlingSystem(); }
        public bool CanPrintFormat(string format) { return _kisController.CanPrintFormat(format); }
        public List<Printer> GetPrinters() { return _kisController.GetPrinters(); }


        /// <summary>
        /// Order(s) to print
        /// </summary>
        /// <param name="jobs">A list of one or many order to print</param>
        public void Print(List<PrintJob> jobs)
        {
            // The counter is overwritten, not added to, so calling Print again before the previous
            // batch finishes makes decurling stop on the new batch's count alone. A null list
            // throws here before anything is logged or sent.
            _numberOfJobToPrint = jobs.Count;
            Logger.Write("LanleDor", "Print - Number of jobs to print = " + _numberOfJobToPrint, ProxyServiceLogger.ELogCriticity.Message);
            _kisController.Print(jobs);
        }


        /// <summary>
        /// The amount is passed as a double; ClosePaymentSession takes a decimal refund and
        /// converts it to double before passing it on, so very precise decimal values may be
        /// rounded.
        /// </summary>
        public void OpenPaymentSession(double amount, bool maintenanceMode = false) { _kisController.OpenPaymentSession(amount, maintenanceMode); }
        public void ClosePaymentSession(decimal amountToRefund) { _kisController.ClosePaymentSession((Double)amountToRefund); }
        public void SuspendPaymentSession() { _kisController.SuspendPaymentSession(); }    
        public List<EPaymentType> GetPaymentTypes() { return _kisController.GetPaymentTypes(); }
        public bool IsCashbackAvailable() { return _kisController.IsCashbackAvailable(); }
        public bool GetSupportedAmount(out Double minAmount, out Double maxAmount) { return _kisController.GetSupportedAmount(out minAmount, out maxAmount); }
        public bool GetCashbackSupportedAmount(out Double minAmount, out Double maxAmount) { return _kisController.GetCashbackSupportedAmount(out minAmount, out maxAmount); }
        public bool Cashback(Double amount) { return _kisController.Cashback(amount); }


        public void SetLanguage(String language) { _kisController.SetLanguage(language); }

        #region Control mode

        /// <summary>
        /// Start the WIFI access.
        /// </summary>
        public void StartWifi() { 
            // The same guard applies to Wi-Fi and Bluetooth: each start or stop reaches the
            // controller only when the local flag says the state changes, and the flag is set only
            // after the controller call returns.
            if (_isWifiStarted) return;
            
            _kisController.StartWifi(); 
            _isWifiStarted = true;
        }
        
        /// <summary>
        /// Stop the WIFI access.
        /// </summary>
        public void StopWifi() {
            if (!_isWifiStarted) return;

            _kisController.StopWifi();
            _isWifiStarted = false;
        }

        /// <summary>
        /// Open the bluetooth access.
        /// </summary>
        public void StartBluetooth() {
            if (_isBluetoothStarted) return;

            _kisController.StartBluetooth(); 
            _isBluetoothStarted = true;
        }

        /// <summary>
        /// Close the bluetooth access.
        /// </summary>
        public void StopBluetooth() {
            if (!_isBluetoothStarted) return;

            _kisController.StopBluetooth(); 
            _isBluetoothStarted = false;
        }

        /// <summary>
        /// Stop the telemetry client.
        /// </summary>
        public void TelemetryPause() { _kisController.TelemetryPause();}

        /// <summary>
        /// Restart the telemetry client.
        /// </summary>
        public void TelemetryResume() { _kisController.TelemetryResume(); }


        public void ReloadAllServices() { _kisController.ReloadAllServices(); }
        #endregion

        #region Tools

        /// <summary>
        /// Start the Moneygram component.
        /// </summary>
        public void StartMoneygram(bool modeHandicape = false) {

            Logger.Write("LanleDor", "StartMoneygram", ProxyServiceLogger.ELogCriticity.Message);

            _kisController.MoneygramStart(modeHandicape); 
        }
        
        /// <summary>
        /// Stop the Moneygram component.
        /// </summary>
        public void StopMoneygram() {

            Logger.Write("LanleDor", "StopMoneygram", ProxyServiceLogger.ELogCriticity.Message);

            _kisController.MoneygramStop();     
        }
        
        private void OnMoneygramFinished(object sender, MoneygramEventArgs e)
        {
            Logger.Write("LanleDor", "OnMoneygramFinished - Status = " + e.Status, ProxyServiceLogger.ELogCriticity.Message);
            
            // The controller's sender is passed through unchanged, unlike the other relayed
            // events, which name this object as the sender.
            if (MoneygramFinished != null)
                MoneygramFinished(sender, e);
        }

        /// <summary>
        /// Execute a executable of the following list.
        /// </summary>
        /// <param name="tool">A list of executables able to start</param>
        public void RunTool(EDravezaTool tool, bool waitExit = false) { _kisController.RunTool(tool, waitExit); }
        #endregion

        #region Configurator

        public List<String> GetMoneySymbolList() { return _paymentConfigurator.GetMoneySymbolList(); }
        public List<String> GetCreditCardList() { return _paymentConfigurator.GetCreditCardList(); }
        public List<String> GetCurrencyList() { return _paymentConfigurator.GetCurrencyList(); }
        public ECoinDeviceType GetCoinDeviceType() { return _paymentConfigurator.GetCoinDeviceType(); }

        public String GetCreditCard() { return _paymentConfigurator.GetCreditCard(); }
        public String GetConfiguredCurrency() { return _paymentConfigurator.GetConfiguredCurrency(); }
        public String GetConfiguredMoneySymbol(out bool moneySymbolIsBeforePrice) { return _paymentConfigurator.GetConfiguredMoneySymbol(out moneySymbolIsBeforePrice); }

        public List<MoneyInfos> GetBankNotesFromCurrency(String currency) { return _paymentConfigurator.GetBankNotesFromCurrency(currency); }
        public List<MoneyInfos> GetCoinsFromCurrency(String currency) { return _paymentConfigurator.GetCoinsFromCurrency(currency); }
        public List<MoneyInfos> GetCreditCardFromCurrency(String currency) { return _paymentConfigurator.GetCreditCardFromCurrency(currency); }

        public bool GetConfiguredFreePayment() { return _paymentConfigurator.GetConfiguredFreePayment(); }

        public bool ApplyOnMachine(Dictionary<String, Object> data) { return _paymentConfigurator.ApplyOnMachine(data); }

        public void SetMachineName(String machineName) { _kisController.SetMachineName(machineName); }
        public void SetWifiNetworkName(String networkName) { _kisController.SetWifiNetworkName(networkName); }
        public void SetBluetoothNetworkName(String networkName) { _kisController.SetBluetoothName(networkName); }
        public String GetMachineName() { return _kisController.GetMachineName(); }
        public String GetWifiNetworkName() { return _kisController.GetWifiNetworkName(); }
        public String GetBluetoothNetworkName() { return _kisController.GetBluetoothNetworkName(); }

        public List<LanguageInfos> GetSmartphonesApplicationsList(String smartphoneType) { return _kisController.GetSmartphonesApplicationsList(smartphoneType); }
        public bool SetSmartphoneApplications(Dictionary<String, Object> data) { return _kisController.SetSmartphoneApplications(data); }
        
        public bool SetNetworkConnectionType(ENetworkConnectionType connectionType) { return _kisController.SetNetworkConnectionType(connectionType); }
        public ENetworkConnectionType GetNetworkConnectionType() { return _kisController.GetNetworkConnectionType(); }

        
        public void EnableMoneygramService(bool enable)
        {
	        // Only the request is logged; nothing is passed to the controller.
	        Logger.Write("LanleDor", "EnableMoneygramService enable = " + enable, ProxyServiceLogger.ELogCriticity.Message);
        }

	    public bool IsMoneygramEnabled()
        {
            Logger.Write("LanleDor", "IsMoneygramEnabled", ProxyServiceLogger.ELogCriticity.Message);

            // The answer comes from whether the controller reports service 100 as loaded;
            // EnableMoneygramService only writes a log line and does not change what this returns.
            return _kisController.IsServiceLoaded(100);
        }
        #endregion

        #region Events calls

        /// <summary>
        /// Redirection of the statusChanged event from DravezaController
        /// </summary>
        /// <param name="sender"> The object of the sender</param>
        /// <param name="e">The status event type</param>
        private void WhenStatusChanged(object sender, KisStatusChangedEventArgs e)
        {
            Logger.Write("LanleDor", string.Format("WhenStatusChanged - Status = {0}", e.Status), ProxyServiceLogger.ELogCriticity.Message);

            if (StatusChanged != null)
            {
                    // Fresh event arguments are built from the received ones, so subscribers do
                    // not share the controller's instance.
                    StatusChanged(this, new KisStatusChangedEventArgs(e.Status));
            }
        }

        /// <summary>
        /// Redirection of the MoneyInserted event from DravezaController
        /// </summary>
        /// <param name="sender"> The object of the sender</param>
        /// <param name="e">The MoneyInserted variables</param>
        private void WhenMoneyInserted(object sender, KisMoneyInsertedEventArgs e)
        {
            Logger.Write("LanleDor", string.Format("WhenMoneyInserted - Device = {0}, Amount = {1}", e.Device, e.Amount), ProxyServiceLogger.ELogCriticity.Message);

            if (MoneyInserted != null)
            {
                MoneyInserted(this, new KisMoneyInsertedEventArgs(e.Amount, e.Device));
            }
        }

        /// <summary>
        /// Redirection of the MoneyCashedback event from DravezaController
        /// </summary>
        /// <param name="sender"> The object of the sender</param>
        /// <param name="e">The MoneyCashedback variables</param>
        private void WhenMoneyCashedback(object sender, KisMoneyInsertedEventArgs e)
        {
            Logger.Write("LanleDor", string.Format("WhenMoneyCashedback - Device = {0}, Amount = {1}", e.Device, e.Amount), ProxyServiceLogger.ELogCriticity.Message);

            if(MoneyCashedback != null)
            {
                MoneyCashedback(this, new KisMoneyInsertedEventArgs(e.Amount, e.Device));
            }
        }

        /// <summary>
        /// Redirection of the PaymentFinished event from DravezaController
        /// </summary>
        /// <param name="sender"> The object of the sender</param>
        /// <param name="eUnused">The PaymentFinished variables</param>
        private void WhenPaymentFinished(object sender, EventArgs eUnused)
        {
            Logger.Write("LanleDor", "WhenPaymentFinished", ProxyServiceLogger.ELogCriticity.Message);

            if (PaymentFinished != null)
            {
                // The controller's event arguments are discarded and EventArgs.Empty is sent.
                PaymentFinished(this, EventArgs.Empty);
            }
        }

        #endregion

        #region External events

        /// <summary>
        /// Redirection of the JobPrinted event from KisPrinter
        /// </summary>
        /// <param name="sender"> The object of the sender</param>
        /// <param name="e">The type of event that job has finally done</param>
        private void WhenPrinterJobPrinted(object sender, KisJobPrintedEventArgs e)
        {
            Logger.Write("LanleDor", "WhenPrinterJobPrinted", ProxyServiceLogger.ELogCriticity.Message);

            if (JobPrinted != null)
            {
                // The remaining-job counter only moves while someone is subscribed to JobPrinted;
                // with no subscriber, printed jobs are not counted, decurling is not stopped here
                // and the photo counter is not pulsed.
                _numberOfJobToPrint--;
                Logger.Write("LanleDor", "WhenPrinterJobPrinted - Remaining jobs = " + _numberOfJobToPrint, ProxyServiceLogger.ELogCriticity.Message);

                // Decurling stops once the counter falls to zero or below, so a job event arriving
                // after the count is spent, or a Print call with an empty list, still stops it
                // again rather than leaving it running.
                if (_numberOfJobToPrint <= 0)
                {
                    Logger.Write("LanleDor", "WhenPrinterJobPrinted - StopDecurlingSystem", ProxyServiceLogger.ELogCriticity.Message);
                    _kisController.StopDecurlingSystem();
                }
                
                // Subscribers are notified after decurling has been told to stop, and the photo
                // counter is pulsed only after they return, so an exception thrown by a subscriber
                // skips the pulse for that job.
                JobPrinted(this, e);
                // One pulse is sent per printed-job event, regardless of the job's Quantity.
                _kisController.PulsePhotoCounter(1);
            }
        }

        #endregion
    }

    public class KisJobPrintedEventArgs : EventArgs
    {
        /// <summary>
        /// JobId is set only through the constructor; the private setters make each event argument
        /// read-only once built.
        /// </summary>
        public KisJobPrintedEventArgs(string jobId)
        {
            JobId = jobId;
        }
        public string JobId { get; private set; }
    }

    public class KisStatusChangedEventArgs : EventArgs
    {
        public KisStatusChangedEventArgs(SelbeDor.Model.EModelPaymentStatus newStatus)
        {
            Status = newStatus;
        }
        public SelbeDor.Model.EModelPaymentStatus Status { get; private set; }
    }

    public class KisMoneyInsertedEventArgs : EventArgs
    {
        /// <summary>
        /// Amount is a decimal here even though payment sessions and cashback take doubles.
        /// </summary>
        public KisMoneyInsertedEventArgs(Decimal amount, EPaymentDeviceType device)
        {
            Amount = amount;
            Device = device;
        }
        public Decimal Amount { get; private set; }
        public EPaymentDeviceType Device { get; private set; }
    }

    /// <summary>
    /// Printer object to contains all printer information
    /// </summary>
    public class Printer
    {
        /// <summary>
        /// Status and SerialNumber start empty rather than null, Formats starts as an empty list,
        /// and IsAvailable starts false; PrinterId, PrinterName and PrinterType stay null until
        /// set.
        /// </summary>
        public Printer()
        {
            Formats = new List<PrintFormat>();
            IsAvailable = false;
            Status = "";
            SerialNumber = "";
        }
        public List<PrintFormat> Formats { get; set; }
        public bool IsAvailable { get; set; }
        public UInt32 PrintDelay { get; set; }
        public String PrinterId { get; set; }
        public String PrinterName { get; set; }
        public String PrinterType { get; set; }
        public String SerialNumber { get; set; }
        public String Status { get; set; }
        public Int32 StatusId { get; set; }
    }

    /// <summary>
    /// Print format object(papers formats)
    /// </summary>
    public class PrintFormat
    {
         public double DpiX { get; set; }
         public double DpiY { get; set; }
         public String Format { get; set; }
         public double Height { get; set; }
         public bool IsGlossySupported { get; set; }
         public bool IsMatteSupported { get; set; }
         public UInt32 PrintingDelay { get; set; }
         public int PrintsPerSheet { get; set; }
         public Int32 RemainingPaper { get; set; }
         public double Width { get; set; }
     }

    /// <summary>
    /// Print job(order to print by customer)
    /// </summary>
    public class PrintJob
    {
        /// <summary>
        /// The image is produced by calling this delegate, which returns a string.
        /// </summary>
        public Func<string> ComposeImage { get; set; }
        public String FormatId { get; set; }
        public PaperType PaperType { get; set; }
        public String PrinterId { get; set; }
        public String PrintJobId { get; set; }
        public PrintJobStatus PrintJobStatus { get; set; }
        public int Quantity { get; set; }
        public String Tag { get; set; }
    }

    /// <summary>
    /// Class to get money propreties(values, picture-paths, channel and pulse)
    /// </summary>
    public class MoneyInfos
    {
        public String Value { get; set; }
        public String ImagePath { get; set; }
        public Boolean IsSelected { get; set; }
        public String Channel { get; set; }
        public String Pulse { get; set; }
    }

    /// <summary>
    /// Class to get language informations(name, flagpath, tablet-storeCode, isSelected...)
    /// </summary>
    public class LanguageInfos
    {
        public String Name { get; set; }
        public String FlagPath { get; set; }
        public Boolean IsSelected { get; set; }
        public String StoreAppPath { get; set; }
    }

    /// <summary>
    /// Moneygram event handlers arguments :
    ///     - Status : Did it cancel or successfull
    ///     - Transaction : (if success) time and amount of the moneygram operation 
    /// </summary>
    public class MoneygramEventArgs : EventArgs
    {
        /// <summary>
        /// Transactions is stored as given, so it may be null or empty depending on the status the
        /// sender reports.
        /// </summary>
        public MoneygramEventArgs(EMoneygramStatus status, List<MoneygramTransaction> transactions)
        {
            Transactions = transactions;
            Status = status;
        }
        public List<MoneygramTransaction> Transactions { get; private set; }
        public EMoneygramStatus Status { get; private set; }
    }

    /// <summary>
    /// Moneygram transaction results
    /// </summary>
    public class MoneygramTransaction
    {
        public DateTime Time { get; set; }
        public double Amount { get; set; }

        /// <summary>
        /// Time and Amount are set only through this constructor, but both setters stay public.
        /// </summary>
        public MoneygramTransaction(DateTime time, double amount)
        {
            Time = time;
            Amount = amount;
        }
    }
}
