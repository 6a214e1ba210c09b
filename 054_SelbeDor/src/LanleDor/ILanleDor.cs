/*
 * Declares the contract a kiosk front end uses to drive the machine. A plain struct of descriptive
 * strings comes back from GetInformations, and one interface groups the door, printing, payment,
 * cashback, wireless, configuration and separate start/stop service calls. Hardware feedback
 * arrives through events rather than return values: door opening and closing, printed jobs,
 * inserted or returned money, finished payments and status changes. Several queries return a bool
 * and hand their actual results through out parameters.
 */
using System;
using System.Collections.Generic;
using SelbeDor.Model;

namespace LanleDor
{
    /// <summary>
    /// A value type, so each GetInformations call hands back a copy; every field is a string,
    /// including the PIN code and the folder paths.
    /// </summary>
    public struct LanleDorInformations 
    {
        public string AndroidWifiSmartphoneApplicationLogo;
        public string AndroidWifiSmartphoneApplicationName;
        public string AndroidWifiSmartphoneApplicationQRCode;

        public string AppleWifiSmartphoneApplicationLogo;
        public string AppleWifiSmartphoneApplicationName;
        public string AppleWifiSmartphoneApplicationQRCode;
        
        public string BluetoothHotFolderPath;
        public string BluetoothName;
        public string BluetoothPinCode;
        public string WifiHotFolderPath;
        public string WifiSSID;

        public string MachineName;

        public string MachineModel;
        public string MachineType;
    }
    /// <summary>
    /// Draveza Api interface.
    /// 
    /// To manage the kiosks machines throughout the calls of the services API
    /// </summary>
    public interface ILanleDor
    {
        LanleDorInformations GetInformations();
        bool IsAvailable();
        event OnMediaDoorActionHandler MediaDoorClosed;
        event OnMediaDoorActionHandler MediaDoorOpened;
        void OpenIODoor();
        void CloseIODoor();
        /// <summary>
        /// EnableIODevice and DisableIODevice take a bare int device id and return nothing; only
        /// DisableAllIODevices reports success through a bool result.
        /// </summary>
        void EnableIODevice(int device);
        void DisableIODevice(int device);
        bool DisableAllIODevices();
        void StartDecurlingSystem();
        void StopDecurlingSystem();
        event EventHandler<KisJobPrintedEventArgs> JobPrinted;
        bool CanPrintFormat(string format);
        List<Printer> GetPrinters();
        void Print(List<PrintJob> jobs);
        event EventHandler<KisMoneyInsertedEventArgs> MoneyInserted;
        event EventHandler<KisMoneyInsertedEventArgs> MoneyCashedback;
        event EventHandler PaymentFinished;
        event EventHandler<KisStatusChangedEventArgs> StatusChanged;


        /// <summary>
        /// The amount is a double here, while ClosePaymentSession takes a Decimal refund, so
        /// callers convert between the two types; maintenanceMode defaults to false.
        /// </summary>
        void OpenPaymentSession(double amount, bool maintenanceMode = false);
        void ClosePaymentSession(Decimal amountToRefund );
        void SuspendPaymentSession(); 

                
        List<EPaymentType> GetPaymentTypes();
        void SetLanguage(string language);
        bool IsCashbackAvailable();
        /// <summary>
        /// Both range queries return a bool and deliver the bounds through out parameters, so
        /// callers should check the result before using minAmount and maxAmount.
        /// </summary>
        bool GetSupportedAmount(out double minAmount, out double maxAmount);
        bool GetCashbackSupportedAmount(out double minAmount, out double maxAmount);
        bool Cashback(double amount);
        void StartWifi();
        void StopWifi();
        void StartBluetooth();
        void StopBluetooth();
        void TelemetryPause();
        void TelemetryResume();
        void ReloadAllServices();
      
        event EventHandler<MoneygramEventArgs> MoneygramFinished;
        void StartMoneygram(bool modeHandicape = false);
        void StopMoneygram();
        void RunTool(EDravezaTool tool, bool waitExit = false);

        List<String> GetMoneySymbolList();
        List<String> GetCreditCardList();
        List<String> GetCurrencyList();
        ECoinDeviceType GetCoinDeviceType();
        String GetCreditCard();
        String GetConfiguredCurrency();
        Boolean GetConfiguredFreePayment();
        /// <summary>
        /// Returns the symbol and sets the out flag to say whether the symbol goes before the
        /// price.
        /// </summary>
        String GetConfiguredMoneySymbol(out Boolean moneySymbolIsBeforePrice);

        List<MoneyInfos> GetBankNotesFromCurrency(String currency);
        List<MoneyInfos> GetCoinsFromCurrency(String currency);
        List<MoneyInfos> GetCreditCardFromCurrency(String currency);

        /// <summary>
        /// Takes loosely typed settings as string-keyed objects and returns a bool, as
        /// SetSmartphoneApplications does.
        /// </summary>
        bool ApplyOnMachine(Dictionary<string, object> data);
        void SetMachineName(String machineName);
        void SetBluetoothNetworkName(String networkName);
        void SetWifiNetworkName(String networkName);

        String GetMachineName();
        String GetBluetoothNetworkName();
        String GetWifiNetworkName();

        List<LanguageInfos> GetSmartphonesApplicationsList(string smartphoneType); 
        bool SetSmartphoneApplications(Dictionary<string, object> data);
        bool SetNetworkConnectionType(ENetworkConnectionType connectionType);
        ENetworkConnectionType GetNetworkConnectionType();
        void EnableMoneygramService(bool enable);
        bool IsMoneygramEnabled();
    };
}
