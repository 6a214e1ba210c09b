/*
 * Acts as a single front end over the machine's devices and services: the constructor creates and
 * initializes the IO board, Bluetooth, Wifi, payment, printer, telemetry, Moneygram and services
 * controller models, logging each result, and subscribes to their events. Payment and Moneygram
 * callbacks are logged and re-raised as this class's own events. Every IO board command after
 * construction runs under one shared lock, which also guards the decurling flag. Print marks the
 * caller's jobs as printing and may start decurling first, while CheckPrintJobStatus reconciles
 * those jobs against the printer's job list. Machine name and network connection type are stored
 * in the project environment XML file, and each write is followed by a ProjectInformations
 * refresh.
 */
using SelbeDor.Model;
using Toolbox;
using Toolkit;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace LanleDor
{
    /// <summary>
    /// All device fields are assigned only in the constructor, so every public member assumes
    /// construction has completed.
    /// </summary>
    internal class DravezaController
    {
        #region Members

        /// <summary>
        /// Shared logger singleton; every entry written here is tagged with the source
        /// "DravezaController".
        /// </summary>
        private SelbeDor.Model.ModelLogger Logger { get; set; }

        public SelbeDor.Model.ModelPrinter Printer { get; set; }

        private SelbeDor.Model.IModelBluetooth Bluetooth { get; set; }

        private SelbeDor.Model.IModelIOBoardManager IOBoard { get; set; }

        private SelbeDor.Model.IModelPayment Payment { get; set; }

        /// <summary>
        /// Session wrapper built on the same Payment model; session calls go through it, while
        /// amount-range and direct cashback queries go straight to Payment.
        /// </summary>
        private SelbeDor.Model.Payment PaymentService { get; set; }

        /// <summary>
        /// Cache filled only by GetPrinters; until then it is empty, so CanPrintJobStrategy finds
        /// no formats and counts nothing.
        /// </summary>
        private List<Printer> Printers { get; set; }

        private List<EPaymentType> PaymentTypeList { get; set; }

        private SelbeDor.Model.IModelWifiManagement Wifi { get; set; }

        private SelbeDor.Model.IModelTelemetry Telemetry { get; set; }

        private SelbeDor.Model.IModelMoneygram Moneygram { get; set; }

        private SelbeDor.Model.IModelServicesController ServicesController { get; set; }

        /// <summary>
        /// Serializes IO board calls from door, USB, decurling, photo-counter and availability
        /// methods so two threads never drive the board at once.
        /// </summary>
        private object m_ioBoardLock;

        /// <summary>
        /// Only read or written under m_ioBoardLock; it lets StopDecurlingSystem skip the board
        /// call when decurling was never started.
        /// </summary>
        private bool DecurlingSystemStarted { get; set; }

        #endregion

        #region events

        /// <summary>
        /// Raised from WhenPaymentMoneyInserted with the amount converted to decimal.
        /// </summary>
        public event EventHandler<KisMoneyInsertedEventArgs> MoneyInserted;

        /// <summary>
        /// Raised from WhenPaymentCashbacked and reuses the money-inserted argument type.
        /// </summary>
        public event EventHandler<KisMoneyInsertedEventArgs> MoneyCashbacked;

        /// <summary>
        /// Carries the payment model's new status unchanged.
        /// </summary>
        public event EventHandler<KisStatusChangedEventArgs> StatusChanged;

        /// <summary>
        /// Raised with EventArgs.Empty; the cashback flag received from the payment service is only
        /// logged.
        /// </summary>
        public event EventHandler PaymentFinished;

        /// <summary>
        /// Forwarded from the Moneygram model with that model's sender, not this controller.
        /// </summary>
        public event EventHandler<MoneygramEventArgs> MoneygramFinished;

        #endregion

        #region public methods

        /// <summary>
        /// Constructor
        /// </summary>
        public DravezaController()
        {
            // Created before any device so the lock exists before any public method can run.
            m_ioBoardLock = new object();
            DecurlingSystemStarted = false;

            // Logger initialization
            this.Logger = SelbeDor.Model.ModelLogger.Instance;
            Logger.Write("DravezaController", "Constructor initialization", ProxyServiceLogger.ELogCriticity.Message);

            // IOBoard initialization
            this.IOBoard = new SelbeDor.Model.ModelIOBoardManager();
            // The result is only logged; construction continues even when a device fails to
            // initialize, and the same variable is reused for each device.
            bool initRes = this.IOBoard.Initialize();
            Logger.Write("DravezaController", "IOBoard initialized = " + initRes.ToString(), ProxyServiceLogger.ELogCriticity.Message);
            // Both door handlers are subscribed but take no action.
            this.IOBoard.MediaDoorOpened += new OnMediaDoorActionHandler(this.OnMediaDoorOpened);
            this.IOBoard.MediaDoorClosed += new OnMediaDoorActionHandler(this.OnMediaDoorClosed);

            // Bluetooth initialization
            this.Bluetooth = new SelbeDor.Model.ModelBluetooth();
            initRes = this.Bluetooth.Initialize();
            Logger.Write("DravezaController", "Bluetooth initialized = " + initRes.ToString(), ProxyServiceLogger.ELogCriticity.Message);

            // Wifi management initialization
            this.Wifi = new SelbeDor.Model.ModelWifiManagement();
            initRes = this.Wifi.Initialize();
            Logger.Write("DravezaController", "Wifi initialized = " + initRes.ToString(), ProxyServiceLogger.ELogCriticity.Message);

            // Payment initialization
            this.Payment = new SelbeDor.Model.ModelPayment();
            initRes = this.Payment.Initialize();
            Logger.Write("DravezaController", "Payment initialized = " + initRes.ToString(), ProxyServiceLogger.ELogCriticity.Message);
            // Must come after Payment.Initialize because the session wrapper is built on that
            // initialized instance.
            PaymentService = new SelbeDor.Model.Payment(this.Payment);
            // These four subscriptions are the only route by which payment events reach this
            // class's public events.
            PaymentService.OnModelPaymentOnMoneyInsertedEvent += new OnModelPaymentOnMoneyInsertedHandler(WhenPaymentMoneyInserted);
            PaymentService.PaymentCashBackEvent += new OnModelPaymentOnMoneyCashedBackHandler(WhenPaymentCashbacked);
            PaymentService.PaymentFinishedEvent += new PaymentFinishedHandler(WhenPaymentFinished);
            PaymentService.PaymentStatusChangedEvent += new OnModelPaymentStatusChangedHandler(WhenPaymentStatusChanged);

            // Printer initialization
            this.Printer = new SelbeDor.Model.ModelPrinter();
            initRes = this.Printer.Initialize();
            Logger.Write("DravezaController", "Printer initialized = " + initRes.ToString(), ProxyServiceLogger.ELogCriticity.Message);
            // Starts empty so later loops over it never see null.
            Printers = new List<Printer>();

            // Telemetry initialization
            Telemetry = new SelbeDor.Model.ModelTelemetry();
            initRes = Telemetry.Initialize();
            Logger.Write("DravezaController", "Telemetry initialized = " + initRes.ToString(), ProxyServiceLogger.ELogCriticity.Message);

            // Moneygram initialization
            Moneygram = new SelbeDor.Model.ModelMoneygram();
            initRes = Moneygram.Initialize();
            // Subscribed after Initialize, so events raised during initialization are not
            // forwarded.
            Moneygram.MoneygramFinished += OnMoneygramFinished;
            Logger.Write("DravezaController", "Moneygram initialized = " + initRes.ToString(), ProxyServiceLogger.ELogCriticity.Message);
            
            // Services controller initialization
            ServicesController = new SelbeDor.Model.ModelServicesController();
            initRes = ServicesController.Initialize();
            Logger.Write("DravezaController", "ServicesController initialized = " + initRes.ToString(), ProxyServiceLogger.ELogCriticity.Message);
        }

        public bool CanPrintFormat(string format)
        {
            // The format string is passed through unchanged to the printer model.
            bool result = this.Printer.CanPrint(format);
            Logger.Write("DravezaController", string.Format("CanPrintFormat - Format  = {0}, Result = {1}", format, result), ProxyServiceLogger.ELogCriticity.Message);
            return result;
        }

        public void CloseIODoor()
        {
#pragma warning disable 420
            // Keeps the door command from overlapping other board calls made under the same lock.
            lock (this.m_ioBoardLock)
#pragma warning restore 420
            {
                this.IOBoard.CloseMediaDoor();
            }
        }

        public void ClosePaymentSession(double amountToRefund)
        {
            Logger.Write("DravezaController", string.Format("ClosePaymentSession - amountToRefund  = {0}", amountToRefund), ProxyServiceLogger.ELogCriticity.Message);
            // The refund amount is passed through unchanged; any check on it happens in the
            // payment service.
            this.PaymentService.Close(amountToRefund);
        }

        public void DisableIODevice(int device)
        {
#pragma warning disable 420
            lock (this.m_ioBoardLock)
#pragma warning restore 420
            {
                Logger.Write("DravezaController", string.Format("DisableIODevice - device  = {0}", device), ProxyServiceLogger.ELogCriticity.Message);
                // The integer is handed to the board as a USB device number; false turns it off,
                // and EnableIODevice below passes true.
                this.IOBoard.EnableUSBDevice(device, false);
            }
        }

        public void EnableIODevice(int device)
        {
#pragma warning disable 420
            lock (this.m_ioBoardLock)
#pragma warning restore 420
            {
                Logger.Write("DravezaController", string.Format("EnableIODevice - device  = {0}", device), ProxyServiceLogger.ELogCriticity.Message);
                this.IOBoard.EnableUSBDevice(device, true);
            }
        }

        public void StartDecurlingSystem()
        {
#pragma warning disable 420
            lock (this.m_ioBoardLock)
#pragma warning restore 420
            {
                Logger.Write("DravezaController", "StartDecurlingSystem", ProxyServiceLogger.ELogCriticity.Message);
                // Set before the board call, so if the board throws, the flag is still true and a
                // later stop will still issue the stop command.
                DecurlingSystemStarted = true;
                this.IOBoard.StartDecurlingSystem();
            }
        }

        public void StopDecurlingSystem()
        {
#pragma warning disable 420
            lock (this.m_ioBoardLock)
#pragma warning restore 420
            {
                // Makes repeated stops harmless: after the first stop, the flag is false and
                // further calls do nothing until the next start.
                if (DecurlingSystemStarted)
                {
                    Logger.Write("DravezaController", "StopDecurlingSystem", ProxyServiceLogger.ELogCriticity.Message);
                    this.IOBoard.StopDecurlingSystem();
                    DecurlingSystemStarted = false;
                }
            }
        }

        public LanleDorInformations GetInformations()
        {
            // Every value is queried live from the device models on each call; the Wifi
            // application fields are fetched separately for the platform keys "Android" and
            // "Apple".
            return new LanleDorInformations()
            {
                BluetoothName = this.Bluetooth.GetName(),
                BluetoothPinCode = this.Bluetooth.GetPinCode(),
                BluetoothHotFolderPath = this.Bluetooth.GetHotFolderPath(),
                WifiSSID = this.Wifi.GetSSID(),
                WifiHotFolderPath = this.Wifi.GetHotFolderPath(),
                AndroidWifiSmartphoneApplicationLogo = this.Wifi.GetSmartphoneApplicationLogo("Android"),
                AndroidWifiSmartphoneApplicationName = this.Wifi.GetSmartphoneApplicationName("Android"),
                AndroidWifiSmartphoneApplicationQRCode = this.Wifi.GetSmartphoneApplicationQRCode("Android"),
                AppleWifiSmartphoneApplicationLogo = this.Wifi.GetSmartphoneApplicationLogo("Apple"),
                AppleWifiSmartphoneApplicationName = this.Wifi.GetSmartphoneApplicationName("Apple"),
                AppleWifiSmartphoneApplicationQRCode = this.Wifi.GetSmartphoneApplicationQRCode("Apple"),
                MachineName = ProjectInformations.Instance.GetMachineName(),
                MachineModel = ProjectInformations.Instance.GetApplicationName(),
                MachineType = ProjectInformations.Instance.GetTelemetryType(),
            };
        }

        public List<LanguageInfos> GetSmartphonesApplicationsList(string smartphoneType)
        {
            // Pure pass-through; the smartphone type string is not checked here.
            return this.Wifi.GetSmartphonesApplicationsList(smartphoneType);
        }

        public bool SetSmartphoneApplications(Dictionary<string, object> data)
        {
            // Pass-through; the dictionary is applied by the Wifi model and its boolean result is
            // returned as is.
            return this.Wifi.ApplyOnMachine(data);
        }

        public List<Printer> GetPrinters()
        {
            Logger.Write("DravezaController", "GetPrinters - List :", ProxyServiceLogger.ELogCriticity.Message);
            // Replaces the cache on every call; the returned list is the same reference now held
            // in Printers, which CanPrintJobStrategy then searches.
            this.Printers = this.Printer.GetPrinters();

            foreach (Printer printer in this.Printers)
            {
                Logger.Write("DravezaController", string.Format("Printer : PrinterId({0}), SerialNumber({1}), Available({2})", printer.PrinterId, printer.SerialNumber, printer.IsAvailable), ProxyServiceLogger.ELogCriticity.Message);
            }

            return this.Printers;
        }

        public List<EPaymentType> GetPaymentTypes()
        {
            Logger.Write("DravezaController", "GetPaymentTypes - List :", ProxyServiceLogger.ELogCriticity.Message);
            List<ServicePaymentManagement.Contract.EPaymentType> paymentTypesNativeList = this.Payment.GetPaymentTypes();
            List<EPaymentType> paymentTypesList = new List<EPaymentType>();

            foreach (ServicePaymentManagement.Contract.EPaymentType paymentTypeNative in paymentTypesNativeList)
            {
                // The cast goes by underlying numeric value, so each native enum value must have
                // the same number in the local enum; order is kept, and an empty native list gives
                // an empty result.
                EPaymentType paymentType = (EPaymentType)paymentTypeNative;
                Logger.Write("DravezaController", "PaymentType = " + paymentType, ProxyServiceLogger.ELogCriticity.Message);
                paymentTypesList.Add(paymentType);
            }

            return paymentTypesList;
        }

        public bool IsAvailable()
        {
            try
            {
                // The printer is queried outside the lock; only the board query below is
                // serialized.
                bool result = this.Printer.IsAvailable();
                Logger.Write("DravezaController", "IsAvailable - Printer Result = " + result.ToString(), ProxyServiceLogger.ELogCriticity.Message);

#pragma warning disable 420
                lock (this.m_ioBoardLock)
#pragma warning restore 420
                {
                    bool resultIOBoard = this.IOBoard.IsAvailable();
                    Logger.Write("DravezaController", "IsAvailable - IOBoard Result = " + resultIOBoard.ToString(), ProxyServiceLogger.ELogCriticity.Message);
                    // Both must be true; returning from inside the lock block still releases the
                    // lock.
                    return result && resultIOBoard;
                }
            }
            catch (Exception e)
            {
                // Any exception from either query makes the machine report unavailable rather than
                // throw.
                Logger.Write("DravezaController", "Exception = " + e, ProxyServiceLogger.ELogCriticity.Message);
                return false;
            }
        }

        public void OpenIODoor()
        {
#pragma warning disable 420
            lock (this.m_ioBoardLock)
#pragma warning restore 420
            {
                this.IOBoard.OpenMediaDoor();
            }
        }

        public void OpenPaymentSession(double amount, bool maintenanceMode = false)
        {
            Logger.Write("DravezaController", string.Format("OpenPaymentSession - Amount = {0}", amount), ProxyServiceLogger.ELogCriticity.Message);
            // The result is only logged; callers get no indication that the session failed to
            // open.
            bool result = this.PaymentService.Initialize(amount, maintenanceMode);
            Logger.Write("DravezaController", string.Format("OpenPaymentSession - Result = {0}", result), ProxyServiceLogger.ELogCriticity.Message);
        }

        public void SetLanguage(string language)
        {
            Logger.Write("DravezaController", string.Format("SetLanguage - language = {0}", language), ProxyServiceLogger.ELogCriticity.Message);
            this.PaymentService.PaymentSetLanguage(language);
        }

        /// <summary>
        /// Does nothing when the printer is unavailable or the list is empty; in that case the job
        /// statuses are left untouched. A null list throws at the first log line.
        /// </summary>
        public void Print(List<PrintJob> jobs)
        {
            Logger.Write("DravezaController", "Print - Nb jobs = " + jobs.Count, ProxyServiceLogger.ELogCriticity.Message);
            
            if (this.Printer.IsAvailable() && jobs.Count > 0)
            {
                Logger.Write("DravezaController", "Print - Printer ready to print jobs", ProxyServiceLogger.ELogCriticity.Message);
                bool runUncurling = false;
                // Called before the jobs are selected, so the session is closed even when no job
                // ends up being sent.
                this.Printer.CloseSession();
                List<PrintJob> jobsToPrint = new List<PrintJob>();

                foreach (PrintJob job in jobs)
                {
                    // Only ToStart jobs are sent; their status is switched to Printing on the
                    // caller's own objects before the printer is called. Example: A (ToStart,
                    // "06x08") and B (Printing, "10x15") give jobsToPrint [A], runUncurling true,
                    // and A becomes Printing.
                    if (job.PrintJobStatus == PrintJobStatus.ToStart)
                    {
                        // Only these four format ids request decurling; a batch containing any one
                        // of them starts it for the whole batch.
                        if (job.FormatId == "08x06" || job.FormatId == "06x08" || job.FormatId == "09x06" || job.FormatId == "06x09")
                            runUncurling = true;
                        
                        jobsToPrint.Add(job);
                        job.PrintJobStatus = PrintJobStatus.Printing;
                    }
                }

                Logger.Write("DravezaController", "Print - Run uncurling system = " + runUncurling, ProxyServiceLogger.ELogCriticity.Message);

                // With no ToStart jobs, neither decurling nor printing is started.
                if (jobsToPrint.Count > 0)
                {
                    if (runUncurling)
                        this.StartDecurlingSystem();

                    this.Printer.Print(jobsToPrint);
                }
            }
        }

        public void StartBluetooth()
        {
            Logger.Write("DravezaController", "StartBluetooth", ProxyServiceLogger.ELogCriticity.Message);
            this.Bluetooth.Start();
        }

        public void StartWifi()
        {
            Logger.Write("DravezaController", "StartWifi", ProxyServiceLogger.ELogCriticity.Message);
            this.Wifi.Start();
        }

        public void StopBluetooth()
        {
            Logger.Write("DravezaController", "StopBluetooth", ProxyServiceLogger.ELogCriticity.Message);
            this.Bluetooth.Stop();
        }

        public void StopWifi()
        {
            Logger.Write("DravezaController", "StopWifi", ProxyServiceLogger.ELogCriticity.Message);
            this.Wifi.Stop();
        }

        public void SetWifiNetworkName(string networkName)
        {
            Logger.Write("DravezaController", "SetWifiNetworkName - NetworkName = " + networkName, ProxyServiceLogger.ELogCriticity.Message);
            // Order matters: the SSID is set first, then the machine name is written, and then
            // SetBluetoothName writes the name again and refreshes Bluetooth.
            this.Wifi.SetSSID(networkName);
            this.ChangeMachineName(networkName);
            this.SetBluetoothName(networkName);
        }

        public void SetBluetoothName(string bluetoothName)
        {
            Logger.Write("DravezaController", "SetBluetoothName - BluetoothName = " + bluetoothName, ProxyServiceLogger.ELogCriticity.Message);
            this.ChangeMachineName(bluetoothName);
            // Takes no name argument and runs after the environment file has already been
            // rewritten with the new name.
            this.Bluetooth.UpdateName();
        }

        public void SetMachineName(string machineName)
        {
            Logger.Write("DravezaController", "SetMachineName - MachineName = " + machineName, ProxyServiceLogger.ELogCriticity.Message);
            // Together with SetWifiNetworkName and SetBluetoothName, one call writes the same name
            // to the environment file three times, sets the SSID and updates Bluetooth.
            this.ChangeMachineName(machineName);
            this.SetWifiNetworkName(machineName);
        }

        public string GetWifiNetworkName()
        {
            string networkName = this.Wifi.GetSSID();
            Logger.Write("DravezaController", "GetWifiNetworkName - SSID = " + networkName, ProxyServiceLogger.ELogCriticity.Message);
            return networkName;
        }

        public string GetBluetoothNetworkName()
        {
            string bluetoothName = this.Bluetooth.GetName();
            Logger.Write("DravezaController", "GetBluetoothNetworkName - Bluetooth = " + bluetoothName, ProxyServiceLogger.ELogCriticity.Message);
            return bluetoothName;
        }

        public string GetMachineName()
        {
            // Read from ProjectInformations rather than from the XML file directly.
            string machineName = ProjectInformations.Instance.GetMachineName();
            Logger.Write("DravezaController", "GetMachineName - MachineName = " + machineName, ProxyServiceLogger.ELogCriticity.Message);
            return machineName;
        }

        public void SuspendPaymentSession()
        {
            Logger.Write("DravezaController", "SuspendPaymentSession", ProxyServiceLogger.ELogCriticity.Message);
            // Suspends the session through the wrapper; a later close or refund still goes through
            // ClosePaymentSession.
            this.PaymentService.Suspend();
        }

        public bool IsCashbackAvailable()
        {
            // Asks the session wrapper, whereas the cashback amount range comes from the Payment
            // model directly.
            bool result = PaymentService.IsCashBackAvailable();
            Logger.Write("DravezaController", "IsCashbackAvailable - Result = " + result.ToString(), ProxyServiceLogger.ELogCriticity.Message);
            return result;
        }

        public void PulsePhotoCounter(int number)
        {
            // Same board lock as the door and USB calls; the count is passed through unchanged.
            lock (m_ioBoardLock)
            {
                Logger.Write("DravezaController", "PulsePhotoCounter - Number = " + number, ProxyServiceLogger.ELogCriticity.Message);
                IOBoard.PulsePhotoCounter(number);
            }
        }

        public void TelemetryPause()
        {
            Logger.Write("DravezaController", "TelemetryPause", ProxyServiceLogger.ELogCriticity.Message);
            // Pause and Resume are plain pass-throughs with no state tracked here.
            this.Telemetry.Pause();
        }

        public void TelemetryResume()
        {
            Logger.Write("DravezaController", "TelemetryResume", ProxyServiceLogger.ELogCriticity.Message);
            this.Telemetry.Resume();
        }

        public void ReloadAllServices()
        {
            Logger.Write("DravezaController", "ReloadAllServices", ProxyServiceLogger.ELogCriticity.Message);
            // Delegates to the services controller; nothing is cached here that needs to be reset.
            this.ServicesController.ReloadAllServices();
        }

        public bool SetNetworkConnectionType(ENetworkConnectionType connectionType)
        {
            Logger.Write("DravezaController", "SetNetworkConnectionType - Connection type = " + connectionType, ProxyServiceLogger.ELogCriticity.Message);
            // Stays false when the environment file cannot be opened.
            bool result = false;

            try
            {
                XmlManagement xml = new XmlManagement();
                if (xml.Open(PathFacilities.Instance.GetProjectEnvironmentFile()))
                {
                    // The enum name, not its number, is written into the "type" attribute; the
                    // file is saved even if this set reports failure, and the method returns the
                    // set result.
                    result = xml.SetAttributeValueFromXPath("//NetworkConnection", "type", connectionType.ToString());
                    xml.Save();
                    xml.Close();
                    ProjectInformations.Instance.RefreshFiles();
                }
            }
            catch (Exception ex)
            {
                // Any XML exception is logged as fatal and reported as false instead of thrown.
                Logger.Write("DravezaController", "SetNetworkConnectionType - Exception = " + ex, ProxyServiceLogger.ELogCriticity.FatalError);
                result = false;
            }

            return result;
        }

        public ENetworkConnectionType GetNetworkConnectionType()
        {
            Logger.Write("DravezaController", "GetNetworkConnectionType", ProxyServiceLogger.ELogCriticity.Message);
            ENetworkConnectionType result = ENetworkConnectionType.None;

            XmlManagement xml = new XmlManagement();
            // Not wrapped in try, so exceptions from opening or reading the file reach the caller.
            if (xml.Open(PathFacilities.Instance.GetProjectEnvironmentFile()))
            {
                // A missing attribute yields the default "None"; text that Enum.TryParse rejects
                // (it is case-sensitive here) also falls back to None.
                if (!Enum.TryParse(xml.GetAttributeValueFromXPathWithDefaultValue("//NetworkConnection", "type", ENetworkConnectionType.None.ToString()), out result))
                {
                    result = ENetworkConnectionType.None;
                }
            }

            Logger.Write("DravezaController", "GetNetworkConnectionType - NetworkConnectioType = " + result, ProxyServiceLogger.ELogCriticity.Message);
            return result;
        }

        public bool GetSupportedAmount(out double minAmount, out double maxAmount)
        {
            // Both out values come straight from the Payment model, bypassing the session wrapper.
            bool result = Payment.GetSupportedAmount(out minAmount, out maxAmount);
            Logger.Write("DravezaController", string.Format("GetSupportedAmount - Result = {0}, MinAmount = {1}, MinAmount = {2}", result, minAmount, maxAmount), ProxyServiceLogger.ELogCriticity.Message);
            return result;
        }

        public bool GetCashbackSupportedAmount(out double minAmount, out double maxAmount)
        {
            bool result = Payment.GetCashbackSupportedAmount(out minAmount, out maxAmount);
            Logger.Write("DravezaController", string.Format("GetCashbackSupportedAmount - Result = {0}, MinAmount = {1}, MinAmount = {2}", result, minAmount, maxAmount), ProxyServiceLogger.ELogCriticity.Message);
            return result;           
        }

        public bool Cashback(double amount)
        {
            Logger.Write("DravezaController", "Cashback - Amount = " + amount, ProxyServiceLogger.ELogCriticity.Message);
            // Calls the Payment model directly, outside any session opened through PaymentService.
            return Payment.Cashback(amount);
        }

        public void RunTool(EDravezaTool tool, bool waitExit = false)
        {
            Logger.Write("DravezaController", string.Format("RunTool - tool = {0}, waitExit = {1}", tool, waitExit), ProxyServiceLogger.ELogCriticity.Message);
            string exePath = "";

            // Only TicketZ launches anything; every other value is logged and ignored.
            switch(tool)
            {
                case EDravezaTool.TicketZ:
                    // The executable sits under the binaries path in
                    // Base/Internals/IhmTech/TicketZ, and its own folder is used as the working
                    // directory.
                    exePath = Path.Combine(PathFacilities.Instance.GetBinariesPath(), "Base", "Internals", "IhmTech", "TicketZ", "TicketZ.exe");
                    // The process result is discarded, so callers cannot tell whether the tool
                    // ran.
                    this.RunWindowsProcess(exePath, "", "", Path.GetDirectoryName(exePath), waitExit);
                    break;
                default:
                    break;
            }
        }

        public void MoneygramStart(bool modeHandicape = false)
        {
            // The flag is passed through unchanged to the Moneygram model.
            Moneygram.Start(modeHandicape);
        }

        public void MoneygramStop()
        {
            Moneygram.Stop();
        }

        public bool IsServiceLoaded(int serviceId)
        {
            Logger.Write("DravezaController", "IsServiceLoaded serviceId = " + serviceId, ProxyServiceLogger.ELogCriticity.Message);
            // In Moneygram fake mode, every service id is reported as loaded without asking the
            // services controller.
            if (Moneygram.IsFakeMode)
            {
                Logger.Write("DravezaController", "IsServiceLoaded fake mode", ProxyServiceLogger.ELogCriticity.Message);
                return true;
            }
            else
                return ServicesController.IsServiceLoaded(serviceId);
        }
        #endregion

        #region private methods

        private void OnMoneygramFinished(object sender, MoneygramEventArgs e)
        {
            // Null check so the handler does nothing when no listener is attached.
            if (MoneygramFinished != null)
                MoneygramFinished(sender, e);
        }

        /// <summary>
        /// Counts the sheets in use: each job in Printing state adds 1 / PrintsPerSheet of the
        /// first cached format matching its FormatId, and jobs whose format is not found add
        /// nothing. Example: four jobs at 2 prints per sheet give 2.0, so printing is allowed.
        /// </summary>
        private bool CanPrintJobStrategy(List<PrintJob> jobs, PrintJob job)
        {
            Logger.Write("DravezaController", "CanPrintJobStrategy", ProxyServiceLogger.ELogCriticity.Message);
            bool canPrint = false;
            double impressionCounter = 0;

            foreach (PrintJob itemJob in jobs)
            {
                if (itemJob.PrintJobStatus == PrintJobStatus.Printing)
                {
                    PrintFormat itemFormat = null;

                    // Stops at the first printer that knows the format, so earlier printers in the
                    // cache take priority.
                    foreach (Printer printer in Printers)
                    {
                        itemFormat = printer.Formats.FirstOrDefault(x => x.Format == itemJob.FormatId);
                        if (itemFormat != null)
                        {
                            break;
                        }
                    }

                    if (itemFormat != null)
                    {
                        impressionCounter += 1.0 / itemFormat.PrintsPerSheet;
                    }
                }
            }

            Logger.Write("DravezaController", "CanPrintJobStrategy - Printing sheets = " + impressionCounter, ProxyServiceLogger.ELogCriticity.Message);
            // Sums of fractions can land just under a whole number: nine jobs at 1/3 may total
            // 2.9999999, which the offset lifts to about 3.01 and so refuses, just as an exact 3.0
            // would.
            canPrint = impressionCounter + 0.01 < 3; // Use an arbitrary offset (0.01) for having C# double approx.
            Logger.Write("DravezaController", "CanPrintJobStrategy - CanPrint = " + canPrint, ProxyServiceLogger.ELogCriticity.Message);
            return canPrint;
        }

        private void CheckPrintJobStatus(PrintJob job)
        {
            Logger.Write("DravezaController", "CheckPrintJobStatus", ProxyServiceLogger.ELogCriticity.Message);
            if (this.Printer.JobsList.Count == 0)
            {
                Logger.Write("DravezaController", "CheckPrintJobStatus - No Job in job list", ProxyServiceLogger.ELogCriticity.Message);
            }
            else
            {
                List<CommonPrinter.EJobStatus> printEndStatusList = new List<CommonPrinter.EJobStatus>() { CommonPrinter.EJobStatus.CANCELED, CommonPrinter.EJobStatus.DONE, CommonPrinter.EJobStatus.KO, CommonPrinter.EJobStatus.UNKNOWN };
                // Matches by comparing each Guid's default string form (lowercase, hyphenated)
                // with PrintJobId, so any other spelling of the id is not found.
                Guid jobGuid = this.Printer.JobsList.Keys.FirstOrDefault(x => x.ToString() == job.PrintJobId);
                // An unmatched id gives Guid.Empty and leaves the job and the list untouched.
                if (jobGuid != Guid.Empty)
                {
                    SelbeDor.Model.ProductPrintInfos productPrintInfos = this.Printer.JobsList[jobGuid];
                    Logger.Write("DravezaController", "CheckPrintJobStatus - Found job with isprinting = " + productPrintInfos.IsPrinting, ProxyServiceLogger.ELogCriticity.Message);

                    // A job already marked Printed only has its stale entry removed.
                    if (job.PrintJobStatus == PrintJobStatus.Printed)
                    {
                        Logger.Write("DravezaController", "CheckPrintJobStatus - Remove job from internal list", ProxyServiceLogger.ELogCriticity.Message);
                        this.Printer.JobsList.Remove(jobGuid);
                    }
                    else
                    {
                        // An entry no longer printing means the printer event has finished the
                        // job.
                        if (!productPrintInfos.IsPrinting)
                        {
                            job.PrintJobStatus = PrintJobStatus.Printed;
                            this.Printer.JobsList.Remove(jobGuid);
                            Logger.Write("DravezaController", "CheckPrintJobStatus - Job Printed (event)", ProxyServiceLogger.ELogCriticity.Message);
                        }
                        else
                        {
                            // Asks the printer for the status only when this is the sole tracked
                            // job; with several jobs, the job waits for the IsPrinting flag.
                            if (this.Printer.JobsList.Count == 1)
                            {
                                CommonPrinter.EJobStatus status = this.Printer.GetJobStatus(jobGuid);
                                // CANCELED, KO and UNKNOWN are treated as final just like DONE, so
                                // the job is marked Printed in all four cases.
                                if (printEndStatusList.Contains(status))
                                {
                                    job.PrintJobStatus = PrintJobStatus.Printed;
                                    this.Printer.JobsList.Remove(jobGuid);
                                    Logger.Write("DravezaController", "CheckPrintJobStatus - Job Printed (getStatus)", ProxyServiceLogger.ELogCriticity.Message);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region events handlers

        private void OnMediaDoorClosed()
        {
        }

        private void OnMediaDoorOpened()
        {
        }

        private void WhenPaymentFinished(bool cashbackDone)
        {
            // The cashback flag is logged but not passed to listeners.
            Logger.Write("DravezaController", "WhenPaymentFinished - CashbackDone = " + cashbackDone, ProxyServiceLogger.ELogCriticity.Message);

            if (this.PaymentFinished != null)
            {
                this.PaymentFinished(this, EventArgs.Empty);
            }
        }

        private void WhenPaymentStatusChanged(SelbeDor.Model.EModelPaymentStatus newStatus)
        {
            Logger.Write("DravezaController", string.Format("WhenPaymentStatusChanged - status = {0}", newStatus), ProxyServiceLogger.ELogCriticity.Message);

            if (this.StatusChanged != null)
            {
                // Wraps the payment model's status in the controller's own argument type.
                this.StatusChanged(this, new KisStatusChangedEventArgs(newStatus));
            }
        }

        private void WhenPaymentMoneyInserted(int session, EPaymentDeviceType deviceType, double amount)
        {
            Logger.Write("DravezaController", string.Format("WhenPaymentMoneyInserted - session = {0}, deviceType = {1}, amount = {2}", session, deviceType, amount), ProxyServiceLogger.ELogCriticity.Message);

            if (this.MoneyInserted != null)
            {
                // The session number is dropped; the amount is converted from double to decimal
                // for listeners.
                this.MoneyInserted(this, new KisMoneyInsertedEventArgs((decimal)amount, deviceType));
            }
        }

        private void WhenPaymentCashbacked(int session, EPaymentDeviceType deviceType, double amount)
        {
            Logger.Write("DravezaController", string.Format("WhenPaymentCashbacked - session = {0}, deviceType = {1}, amount = {2}", session, deviceType, amount), ProxyServiceLogger.ELogCriticity.Message);

            if (this.MoneyCashbacked != null)
            {
                // Uses the same argument type as money insertion; only the event differs.
                this.MoneyCashbacked(this, new KisMoneyInsertedEventArgs((decimal)amount, deviceType));
            }
        }

        #endregion

        #region private Tool methods

        /// <summary>
        /// Writes the same string into both the Name and Guid nodes; the file is saved and
        /// refreshed whether or not the writes succeed, and any exception is swallowed, so callers
        /// get no signal.
        /// </summary>
        private void ChangeMachineName(string machineName)
        {
            try
            {
                Logger.Write("DravezaController", "ChangeMachineName - MachineName = " + machineName, ProxyServiceLogger.ELogCriticity.Message);
                XmlManagement xml = new XmlManagement();
                if (xml.Open(PathFacilities.Instance.GetProjectEnvironmentFile()))
                {
                    bool success = xml.SetNodeValueFromXPath("//GeneralInformations/MachineInformations/Name", machineName)
                                   && xml.SetNodeValueFromXPath("//GeneralInformations/MachineInformations/Guid", machineName);

                    xml.Save();
                    xml.Close();
                    ProjectInformations.Instance.RefreshFiles();
                }
            }
            catch
            {
            }
        }

        private bool RunWindowsProcess(string exePath, string inputArguments, string outputArguments, string workingDir, bool waitForExit)
        {
            try
            {
                // Always joined with a space, so two empty strings give " " as the argument text.
                string arguments = inputArguments + " " + outputArguments;
                Logger.Write("DravezaController", string.Format("RunWindowsProcess - exePath = {0}, arguments = {1}, workingDir = {2}, waitForExit = {3}", exePath, arguments, workingDir, waitForExit),
                    ProxyServiceLogger.ELogCriticity.Message);
                ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
                startInfo.Arguments = arguments;
                // Shell execution has to be off for standard output redirection, which .NET
                // rejects otherwise.
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                startInfo.WorkingDirectory = workingDir;
                startInfo.FileName = exePath;
                startInfo.RedirectStandardOutput = true;

                Process convertProcess = Process.Start(startInfo);

                // Without waiting, the method returns while the tool is still running.
                if (waitForExit)
                    convertProcess.WaitForExit();

                return convertProcess.ExitCode != 0;
            }
            catch (Exception e)
            {
                Logger.Write("DravezaController", "RunWindowsProcess - Exception = " + e, ProxyServiceLogger.ELogCriticity.FatalError);
                return false;
            }
        }
        #endregion
    }
}
