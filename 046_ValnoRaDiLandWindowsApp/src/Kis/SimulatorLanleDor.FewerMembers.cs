/*
 * Implements ILanleDor without hardware. Nearly every query returns fixed values, and most
 * commands do nothing or just report success. GetPrinters reports two ready printers with two
 * formats each, and the smartphone application list comes from folders under
 * Desktop\KisData\Smartphones. Print writes each job's composed image into Desktop\KisData\Orders
 * and then, on a background task, raises JobPrinted for each job at timed intervals. A file named
 * "error" in that folder stops any events not yet raised. JobPrinted is the only event this class
 * raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using SelbeDor.Model;
using LanleDor;

namespace ValnoRa.DiLand.WindowsApp.Kis
{
    public class SimulatorLanleDor : ILanleDor
    {
        /// <summary>
        /// Used only by TelemetryPause and TelemetryResume.
        /// </summary>
        private readonly Logger logger;

        public SimulatorLanleDor()
        {
            this.logger = LogManager.GetLogger(this);
        }

        /// <summary>
        /// Raised from Print's background task, one event per job id; the class raises none of the
        /// other events.
        /// </summary>
        public event EventHandler<KisJobPrintedEventArgs> JobPrinted;

        public event OnMediaDoorActionHandler MediaDoorClosed;

        public event OnMediaDoorActionHandler MediaDoorOpened;

        public event EventHandler<KisMoneyInsertedEventArgs> MoneyCashedback;

        public event EventHandler<MoneygramEventArgs> MoneygramFinished;

        public event EventHandler<KisMoneyInsertedEventArgs> MoneyInserted;

        public event EventHandler PaymentFinished;

        /// <summary>
        /// Applies nothing and reports success for any input.
        /// </summary>
        public bool ApplyOnMachine(Dictionary<string, object> data)
        {
            return true;
        }

        public bool CanPrintFormat(string format)
        {
            return true;
        }

        public bool Cashback(double amount)
        {
            return true;
        }

        public void CloseIODoor()
        {
            
        }

        public void ClosePaymentSession(decimal amountToRefund)
        {
            
        }

        public bool DisableAllIODevices()
        {
            return true;
        }

        public void DisableIODevice(int device)
        {
            
        }

        public void EnableIODevice(int device)
        {
            
        }

        public void EnableMoneygramService(bool enable)
        {
            
        }

        /// <summary>
        /// The currency argument is ignored; the same five notes come back each call, with the
        /// first three marked selected.
        /// </summary>
        public List<MoneyInfos> GetBankNotesFromCurrency(string currency)
        {
            return new List<MoneyInfos>
            {
                new MoneyInfos { Value = "5", IsSelected = true, ImagePath = GetImage("BankNote_5_EUR.jpg") },
                new MoneyInfos { Value = "10", IsSelected = true, ImagePath = GetImage("BankNote_10_EUR.jpg") },
                new MoneyInfos { Value = "20", IsSelected = true, ImagePath = GetImage("BankNote_20_EUR.jpg") },
                new MoneyInfos { Value = "50", IsSelected = false, ImagePath = GetImage("BankNote_50_EUR.jpg") },
                new MoneyInfos { Value = "100", IsSelected = false, ImagePath = GetImage("BankNote_100_EUR.jpg") },
            };
        }

        public string GetBluetoothNetworkName()
        {
            return "BLUETOOTH-NETWORK-NAME";
        }

        /// <summary>
        /// Both limits are 0 and the call still reports success.
        /// </summary>
        public bool GetCashbackSupportedAmount(out double minAmount, out double maxAmount)
        {
            minAmount = 0;
            maxAmount = 0;
            return true;
        }

        public ECoinDeviceType GetCoinDeviceType()
        {
            return ECoinDeviceType.Url;
        }

        public List<MoneyInfos> GetCoinsFromCurrency(string currency)
        {
            // Channels run from "0" to "7" in ascending coin value; the four smallest coins are
            // unselected.
            return new List<MoneyInfos>
            {
                new MoneyInfos { Value = "0.01", IsSelected = false, Channel = "0", ImagePath = GetImage("Coin_1_CENT_EUR.png")  },
                new MoneyInfos { Value = "0.02", IsSelected = false, Channel = "1", ImagePath = GetImage("Coin_2_CENT_EUR.png")  },
                new MoneyInfos { Value = "0.05", IsSelected = false, Channel = "2", ImagePath = GetImage("Coin_5_CENT_EUR.png")  },
                new MoneyInfos { Value = "0.10", IsSelected = true, Channel = "3", ImagePath = GetImage("Coin_10_CENT_EUR.png") },
                new MoneyInfos { Value = "0.20", IsSelected = true, Channel = "4", ImagePath = GetImage("Coin_20_CENT_EUR.png") },
                new MoneyInfos { Value = "0.50", IsSelected = true, Channel = "5", ImagePath = GetImage("Coin_50_CENT_EUR.png") },
                new MoneyInfos { Value = "1.00", IsSelected = true, Channel = "6", ImagePath = GetImage("Coin_1_EUR.png") },
                new MoneyInfos { Value = "2.00", IsSelected = true, Channel = "7", ImagePath = GetImage("Coin_2_EUR.png") },
            };
        }

        public string GetConfiguredCurrency()
        {
            return "EUR";
        }

        public bool GetConfiguredFreePayment()
        {
            return false;
        }

        /// <summary>
        /// The flag says the symbol goes before the price, but the symbol returned is null.
        /// </summary>
        public string GetConfiguredMoneySymbol(out bool moneySymbolIsBeforePrice)
        {
            moneySymbolIsBeforePrice = true;
            return null;
        }

        public string GetCreditCard()
        {
            return "None";
        }

        public List<MoneyInfos> GetCreditCardFromCurrency(string currency)
        {
            return new List<MoneyInfos>
            {
                new MoneyInfos { Value = "VISA", IsSelected = true, ImagePath = GetImage("Visa.png") },
                new MoneyInfos { Value = "Mastercard", IsSelected = true, ImagePath = GetImage("Mastercard.jpg") },
            };
        }

        public List<string> GetCreditCardList()
        {
            return new List<string>
            {
               "None",
               "Type1",
           };
        }

        public List<string> GetCurrencyList()
        {
            return new List<string>() { "EUR", "UK" };
        }

        /// <summary>
        /// Every path sits under a KisData folder on the current user's desktop; the name, PIN and
        /// SSID values are fixed.
        /// </summary>
        public LanleDorInformations GetInformations()
        {
            var kisDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "KisData");
            return new LanleDorInformations
            {
                BluetoothHotFolderPath = Path.Combine(kisDataPath, "BluetoothHotFolderPath"),
                BluetoothName = "BT_NAME",
                BluetoothPinCode = "4444",
                WifiSSID = "SSID",
                WifiHotFolderPath = Path.Combine(kisDataPath, "WifiHotFolderPath"),
                AndroidWifiSmartphoneApplicationName = "Android App Name",
                AndroidWifiSmartphoneApplicationLogo = Path.Combine(kisDataPath, @"Smartphones\Android\AndroidStoreAppImage.png"),
                AndroidWifiSmartphoneApplicationQRCode = Path.Combine(kisDataPath, @"Smartphones\Android\AndroidQRCode.png"),
                AppleWifiSmartphoneApplicationName = "Apple App Name",
                AppleWifiSmartphoneApplicationLogo = Path.Combine(kisDataPath, @"Smartphones\Apple\AppleStoreAppImage.png"),
                AppleWifiSmartphoneApplicationQRCode = Path.Combine(kisDataPath, @"Smartphones\Apple\AppleQRCode.png"),
                MachineModel = "machineModel",
                MachineName = "machineName",
                MachineType = "machineType",
            };
        }

        public string GetMachineName()
        {
            return "MACHINE-NAME";
        }

        public double GetMoneyAlreadyInserted()
        {
            return 0;
        }

        public List<string> GetMoneySymbolList()
        {
            return new List<string>() { "€", "$" };
        }

        public ENetworkConnectionType GetNetworkConnectionType()
        {
            return ENetworkConnectionType.None;
        }

        public List<EPaymentType> GetPaymentTypes()
        {
            return new List<EPaymentType>{ EPaymentType.Cash };
        }

        /// <summary>
        /// New Printer objects are built on every call, so changes made to one result do not carry
        /// over to the next.
        /// </summary>
        public List<Printer> GetPrinters()
        {
            List<Printer> printers = new List<Printer>();

            printers.Add(new Printer
            {
                SerialNumber = "SN1",
                PrinterId = "ID1",
                PrinterName = "NAME 1",
                PrinterType = "TYPE 1",
                IsAvailable = true,
                Status = "READY"
            });

            printers.Add(new Printer
            {
                SerialNumber = "SN2",
                PrinterId = "ID2",
                PrinterName = "NAME 2",
                PrinterType = "TYPE 2",
                IsAvailable = true,
                Status = "READY"
            });

            // Both printers get the same two formats: 10 sheets of the 150 x 100 one and 5 of the
            // 300 x 200 one, at one print per sheet.
            foreach (Printer printer in printers)
            {
                 printer.Formats.Add(new PrintFormat
                 {
                     Format = "04x06",
                     Width = 150,
                     Height = 100,
                     RemainingPaper = 10,
                     PrintsPerSheet = 1
                 });

                 printer.Formats.Add(new PrintFormat
                 {
                     Format = "08x12",
                     Width = 300,
                     Height = 200,
                     RemainingPaper = 5,
                     PrintsPerSheet = 1
                 });
            }

            return printers;
        }

        /// <summary>
        /// Returns one entry per subdirectory of
        /// Desktop\KisData\Smartphones\&lt;smartphoneType&gt;, named after that subdirectory.
        /// </summary>
        public  List<LanguageInfos> GetSmartphonesApplicationsList(string smartphoneType)
        {

            var kisDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "KisData");
            var smartphoneDirectory = Path.Combine(kisDataPath, "Smartphones", smartphoneType);
            var smartphones = new DirectoryInfoEx(smartphoneDirectory, true);

            var result = new List<LanguageInfos>();

            foreach (var applicationDirectory in smartphones.GetDirectories("*"))
            {
                result.Add(new LanguageInfos
                {
                    FlagPath = applicationDirectory.GetChildFile(smartphoneType + "QRCode.png").FullName,
                    IsSelected = false,
                    Name = applicationDirectory.Name,
                    StoreAppPath = applicationDirectory.GetChildFile(smartphoneType + "StoreAppImage.png").FullName
                });
            }

            return result;
        }


        public string GetWifiNetworkName()
        {
            return "WIFI-NETWORK-NAME";
        }

        public bool IsAvailable()
        {
            return true;
        }

        public bool IsCashbackAvailable()
        {
            return true;
        }

        public bool IsMoneygramEnabled()
        {
            return true;
        }

        public void OpenIODoor()
        {
            
        }

        public void OpenPaymentSession(double amount, bool maintenanceMode = false)
        {
            
        }

        /// <summary>
        /// The job images are written before this returns, but the JobPrinted events come later
        /// from a background task, so callers see completion only through the event.
        /// </summary>
        public void Print(List<PrintJob> jobs)
        {
            var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "KisData", "Orders");
            var folder = new DirectoryInfoEx(folderPath, true);
            // Content from an earlier call is removed first, so the folder holds only this batch's
            // images.
            folder.SafeDeleteContent();

            // Select is deferred, so the ids are read from the jobs list only when the background
            // task enumerates them.
            var ids = jobs.Select(x => x.PrintJobId);

            // Only the file's presence matters; nothing is ever written to it here.
            var errorFile = folder.GetChildFile("error");

            foreach (var job in jobs)
            {
                var path = job.ComposeImage();

                // A job with format "04x06" and id "42" is copied to 04x06-42.jpg, overwriting any
                // file of that name.
                var pngFile = folder.GetChildFile(job.FormatId + "-" + job.PrintJobId + ".jpg");
                File.Copy(path, pngFile.FullName, true);
            }

            // With three jobs, the events fire about 5, 7 and 9 seconds after the task starts.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(5000);

                foreach (var id in ids)
                {
                    // Checked before each event, so an error file created part way through stops
                    // every event that has not yet fired.
                    if (errorFile.Exists)
                    {
                        return;
                    }

                    this.JobPrinted(this, new KisJobPrintedEventArgs(id));
                    Thread.Sleep(2000);
                }
            });
        }

        /// <summary>
        /// Prints nothing; both arguments are ignored.
        /// </summary>
        public void PrintImagePath(string imagePath, int quantity)
        {
            
        }

        public void PrintMultipleImages(string[] imagesPath, int quantityByImage)
        {
        }

        public void ReloadAllServices()
        {
            
        }

        public void RunTool(EKisTool tool, bool waitExit = false)
        {
            
        }

        public void SetBluetoothNetworkName(string networkName)
        {
            
        }

        public void SetMachineName(string machineName)
        {
            
        }

        /// <summary>
        /// Reports success without storing the connection type.
        /// </summary>
        public bool SetNetworkConnectionType(ENetworkConnectionType connectionType)
        {
            return true;
        }

        public bool SetSmartphoneApplications(Dictionary<string, object> data)
        {
            return true;
        }

        public void SetWifiNetworkName(string networkName)
        {
            
        }

        public void StartBluetooth()
        {
            
        }

        public void StartDecurlingSystem()
        {
            
        }

        public void StartMoneygram()
        {
            
        }

        public void StartWifi()
        {
            
        }

        public void StopBluetooth()
        {
            
        }

        public void StopDecurlingSystem()
        {
            
        }

        public void StopMoneygram()
        {
            
        }

        public void StopWifi()
        {
            
        }

        public void SuspendPaymentSession()
        {
            
        }

        /// <summary>
        /// Only logs the call; there is no telemetry state to pause or resume.
        /// </summary>
        public void TelemetryPause()
        {
            this.logger.Info("TelemetryPause");
        }

        public void TelemetryResume()
        {
            this.logger.Info("TelemetryResume");
        }

        /// <summary>
        /// Joins the name onto one fixed absolute folder; the file's existence is not checked.
        /// </summary>
        private string GetImage(string name)
        {
            return Path.Combine(@"D:\Spazio\Kis\Coins and Bills", name);
        }

    }
}
