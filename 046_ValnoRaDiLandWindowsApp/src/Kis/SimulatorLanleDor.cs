/*
 * Stands in for the ILanleDor machine interface so the app can run without hardware: most members
 * do nothing or return fixed values such as EUR currency, two ready printers and fixed coin and
 * note lists. The few live parts read and write files under a KisData folder on the current user's
 * desktop. GetPaymentTypes doubles as a poll point: each call first turns the contents of
 * Money.txt into a MoneyInserted event, then reads PaymentTypes.txt. Print copies each job's
 * composed image into KisData\Orders, then raises JobPrinted per job from a background task unless
 * an error file appears there. Of the declared events, only these two are ever raised here.
 */
using System;
using ValnoRa.Base.Logging;
using SelbeDor.Model;
using LanleDor;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using System.Threading;
using System.Threading.Tasks;
using Environment = System.Environment;

namespace ValnoRa.DiLand.WindowsApp.Kis
{
  public class SimulatorLanleDor : ILanleDor
  {
    /// <summary>
    /// Set once in the constructor; only the two telemetry methods write to it.
    /// </summary>
    private readonly Logger logger;

    public SimulatorLanleDor()
    {
      logger = LogManager.GetLogger(this);
    }

    #region ILanleDor
    public event EventHandler<KisJobPrintedEventArgs> JobPrinted;
    public event OnMediaDoorActionHandler MediaDoorClosed;
    public event OnMediaDoorActionHandler MediaDoorOpened;
    public event EventHandler<KisMoneyInsertedEventArgs> MoneyCashedback;
    public event EventHandler<MoneygramEventArgs> MoneygramFinished;
    public event EventHandler<KisMoneyInsertedEventArgs> MoneyInserted;
    public event EventHandler PaymentFinished;
    public event EventHandler<KisStatusChangedEventArgs> StatusChanged;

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
    /// Ignores the currency argument and always returns the five euro notes from 5 to 100, with
    /// only 5, 10 and 20 preselected; values are strings and image paths come from GetImage.
    /// </summary>
    public List<MoneyInfos> GetBankNotesFromCurrency(string currency)
    {
      return new List<MoneyInfos> {
        new MoneyInfos {
          Value = "5",
          IsSelected = true,
          ImagePath = GetImage("BankNote_5_EUR.jpg")
        },
        new MoneyInfos {
          Value = "10",
          IsSelected = true,
          ImagePath = GetImage("BankNote_10_EUR.jpg")
        },
        new MoneyInfos {
          Value = "20",
          IsSelected = true,
          ImagePath = GetImage("BankNote_20_EUR.jpg")
        },
        new MoneyInfos {
          Value = "50",
          IsSelected = false,
          ImagePath = GetImage("BankNote_50_EUR.jpg")
        },
        new MoneyInfos {
          Value = "100",
          IsSelected = false,
          ImagePath = GetImage("BankNote_100_EUR.jpg")
        }
      };
    }

    public string GetBluetoothNetworkName()
    {
      return "BLUETOOTH-NETWORK-NAME";
    }

    /// <summary>
    /// Reports success with both limits at zero.
    /// </summary>
    public bool GetCashbackSupportedAmount(out double minAmount, out double maxAmount)
    {
      minAmount = 0;
      maxAmount = 0;
      return true;
    }

    public ECoinDeviceType GetCoinDeviceType()
    {
      return ECoinDeviceType.None;
    }

    /// <summary>
    /// Ignores the currency argument and returns the eight euro coins, with Channel running 0 to 7
    /// in ascending value and every coin from 10 cents up preselected.
    /// </summary>
    public List<MoneyInfos> GetCoinsFromCurrency(string currency)
    {
      return new List<MoneyInfos> {
        new MoneyInfos {
          Value = "0.01",
          IsSelected = false,
          Channel = "0",
          ImagePath = GetImage("Coin_1_CENT_EUR.png")
        },
        new MoneyInfos {
          Value = "0.02",
          IsSelected = false,
          Channel = "1",
          ImagePath = GetImage("Coin_2_CENT_EUR.png")
        },
        new MoneyInfos {
          Value = "0.05",
          IsSelected = false,
          Channel = "2",
          ImagePath = GetImage("Coin_5_CENT_EUR.png")
        },
        new MoneyInfos {
          Value = "0.10",
          IsSelected = true,
          Channel = "3",
          ImagePath = GetImage("Coin_10_CENT_EUR.png")
        },
        new MoneyInfos {
          Value = "0.20",
          IsSelected = true,
          Channel = "4",
          ImagePath = GetImage("Coin_20_CENT_EUR.png")
        },
        new MoneyInfos {
          Value = "0.50",
          IsSelected = true,
          Channel = "5",
          ImagePath = GetImage("Coin_50_CENT_EUR.png")
        },
        new MoneyInfos {
          Value = "1.00",
          IsSelected = true,
          Channel = "6",
          ImagePath = GetImage("Coin_1_EUR.png")
        },
        new MoneyInfos {
          Value = "2.00",
          IsSelected = true,
          Channel = "7",
          ImagePath = GetImage("Coin_2_EUR.png")
        }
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
    /// Gives no symbol text while still saying the symbol goes before the price, so callers receive
    /// null here.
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
      return new List<MoneyInfos> {
        new MoneyInfos {
          Value = "VISA",
          IsSelected = true,
          ImagePath = GetImage("Visa.png")
        },
        new MoneyInfos {
          Value = "Mastercard",
          IsSelected = true,
          ImagePath = GetImage("Mastercard.jpg")
        }
      };
    }

    public List<string> GetCreditCardList()
    {
      return new List<string> { "None", "Type1" };
    }

    public List<string> GetCurrencyList()
    {
      return new List<string> { "EUR", "UK" };
    }

    /// <summary>
    /// Hot-folder and smartphone image paths are all built under Desktop\KisData, and the other
    /// fields are fixed placeholder strings; the paths are not checked for existence.
    /// </summary>
    public LanleDorInformations GetInformations()
    {
      var desktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      var dataDirPath = Path.Combine(desktopFolderPath, "KisData");
      return new LanleDorInformations {
        BluetoothHotFolderPath = Path.Combine(dataDirPath, "BluetoothHotFolderPath"),
        BluetoothName = "BT_NAME",
        BluetoothPinCode = "4444",
        WifiSSID = "SSID",
        WifiHotFolderPath = Path.Combine(dataDirPath, "WifiHotFolderPath"),
        AndroidWifiSmartphoneApplicationName = "Android App Name",
        AndroidWifiSmartphoneApplicationLogo = Path.Combine(dataDirPath, @"Smartphones\Android\AndroidStoreAppImage.png"),
        AndroidWifiSmartphoneApplicationQRCode = Path.Combine(dataDirPath, @"Smartphones\Android\AndroidQRCode.png"),
        AppleWifiSmartphoneApplicationName = "Apple App Name",
        AppleWifiSmartphoneApplicationLogo = Path.Combine(dataDirPath, @"Smartphones\Apple\AppleStoreAppImage.png"),
        AppleWifiSmartphoneApplicationQRCode = Path.Combine(dataDirPath, @"Smartphones\Apple\AppleQRCode.png"),
        MachineModel = "machineModel",
        MachineName = "machineName",
        MachineType = "machineType"
      };
    }

    public string GetMachineName()
    {
      return "MACHINE-NAME";
    }

    /// <summary>
    /// Always zero; inserted money is only reported through the MoneyInserted event raised by
    /// GetPaymentTypes.
    /// </summary>
    public double GetMoneyAlreadyInserted()
    {
      return 0;
    }

    public List<string> GetMoneySymbolList()
    {
      return new List<string> { "€", "$" };
    }

    public ENetworkConnectionType GetNetworkConnectionType()
    {
      return ENetworkConnectionType.None;
    }

    public List<EPaymentType> GetPaymentTypes()
    {
      // Check money insert
      var desktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      var dataDirPath = Path.Combine(desktopFolderPath, "KisData");
      var moneyFile = Path.Combine(dataDirPath, "Money.txt");
      // Money.txt holds an amount in cents: "250" raises MoneyInserted with 2.50 as a MANUAL
      // payment. The file is emptied afterwards, even when it was already empty, so the same
      // amount is not reported on the next call. If the text is not a decimal, decimal.Parse
      // throws before the file is emptied.
      if (File.Exists(moneyFile))
      {
        var content = File.ReadAllText(moneyFile);
        if (StringUtils.HasContent(content)) {
          // Copying the delegate first means a handler removed between the null check and Invoke
          // cannot cause a NullReferenceException.
          var evt = MoneyInserted;
          if (evt != null) {
            evt.Invoke(this, new KisMoneyInsertedEventArgs(decimal.Parse(content) / 100, EPaymentDeviceType.MANUAL));
          }
        }
        File.WriteAllText(moneyFile, string.Empty);
      }

      var fileName = Path.Combine(desktopFolderPath, "KisData", "PaymentTypes.txt");
      var result = new List<EPaymentType>();
      // A line must equal CB, COINS or NOTES exactly, case included. The result keeps that fixed
      // order whatever the file order and never repeats a type. A missing file gives an empty
      // list.
      if (File.Exists(fileName))
      {
        var lines = File.ReadAllLines(fileName);
        if (lines.Contains("CB"))
          result.Add(EPaymentType.CB);
        if (lines.Contains("COINS"))
          result.Add(EPaymentType.COINS);
        if (lines.Contains("NOTES"))
          result.Add(EPaymentType.NOTES);
      }
      return result;
    }

    /// <summary>
    /// Two identical ready printers, each given a 04x06 format of 150 by 100 with 10 sheets left
    /// and an 08x12 format of 300 by 200 with 5 left.
    /// </summary>
    public List<Printer> GetPrinters()
    {
      var results = new List<Printer>();
      results.Add(new Printer {
        SerialNumber = "SN1",
        PrinterId = "ID1",
        PrinterName = "NAME 1",
        PrinterType = "TYPE 1",
        IsAvailable = true,
        Status = "READY"
      });
      results.Add(new Printer {
        SerialNumber = "SN2",
        PrinterId = "ID2",
        PrinterName = "NAME 2",
        PrinterType = "TYPE 2",
        IsAvailable = true,
        Status = "READY"
      });
      foreach (var p in results)
      {
        p.Formats.Add(new PrintFormat {
          Format = "04x06",
          Width = 150,
          Height = 100,
          RemainingPaper = 10,
          PrintsPerSheet = 1
        });
        p.Formats.Add(new PrintFormat {
          Format = "08x12",
          Width = 300,
          Height = 200,
          RemainingPaper = 5,
          PrintsPerSheet = 1
        });
      }
      return results;
    }

    /// <summary>
    /// Each subfolder of KisData\Smartphones\&lt;smartphoneType&gt; becomes one entry named after
    /// that folder. FlagPath points at &lt;type&gt;QRCode.png and StoreAppPath at
    /// &lt;type&gt;StoreAppImage.png inside it, so type Apple gives AppleQRCode.png and
    /// AppleStoreAppImage.png.
    /// </summary>
    public List<LanguageInfos> GetSmartphonesApplicationsList(string smartphoneType)
    {
      var desktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      var dataDirPath = Path.Combine(desktopFolderPath, "KisData");
      var smartphonesTypeDir = Path.Combine(dataDirPath, "Smartphones", smartphoneType);
      var dir = new DirectoryInfoEx(smartphonesTypeDir);
      var results = new List<LanguageInfos>();
      foreach (var applicationDir in dir.GetDirectories("*"))
      {
        results.Add(new LanguageInfos{
          FlagPath = applicationDir.GetChildFile(smartphoneType + "QRCode.png").FullName,
          IsSelected = false,
          Name = applicationDir.Name,
          StoreAppPath = applicationDir.GetChildFile(smartphoneType + "StoreAppImage.png").FullName
        });
      }
      return results;
    }

    /// <summary>
    /// Allows payment amounts from 0 to 1000 and reports success.
    /// </summary>
    public bool GetSupportedAmount(out double minAmount, out double maxAmount)
    {
      minAmount = 0;
      maxAmount = 1000;
      return true;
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

    public void Print(List<PrintJob> jobs)
    {
      var desktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      var dataDirPath = Path.Combine(desktopFolderPath, "KisData");
      var printDirPath = Path.Combine(dataDirPath, "Orders");

      var printDir = new DirectoryInfoEx(printDirPath);
      // Orders goes through SafeDeleteContent before any copy, so images from an earlier batch are
      // not meant to sit beside the new ones.
      printDir.SafeDeleteContent();

      // Select is lazy, so ids is enumerated inside the background task and reads PrintJobId from
      // the jobs list at that later time.
      var ids = jobs.Select(x => x.PrintJobId);
      // A file named error in Orders stops further JobPrinted events. It is checked before each
      // event, so it can cut off a batch part-way.
      var errorFile = printDir.GetChildFile("error");
      foreach (var job in jobs)
      {
        // Copy image
        var imgPath = job.ComposeImage();
        // Files are named FormatId-PrintJobId.jpg and the copy overwrites, so two jobs sharing
        // both values leave a single file.
        var targetFilePath = printDir.GetChildFile(job.FormatId + "-" + job.PrintJobId + ".jpg");
        File.Copy(imgPath, targetFilePath.FullName, true);
      }

      // Print returns at once and the events arrive from a background task. With three jobs and no
      // error file, JobPrinted fires at roughly 5, 7 and 9 seconds.
      Task.Factory.StartNew(() => {
        Thread.Sleep(5000);
        foreach (var id in ids) {
          if (errorFile.Exists) {
            return;
          } else {
            var evt = JobPrinted;
            if (evt != null) {
              evt.Invoke(this, new KisJobPrintedEventArgs(id));
            }
            Thread.Sleep(2000);
          }
        }
      });
    }

    public void PrintImagePath(string imagePath, int quantity)
    {

    }

    public void PrintMultipleImages(string[] imagesPath, int quantityByImage)
    {

    }

    public void ReloadAllServices()
    {

    }

    public void RunTool(EDravezaTool tool, bool waitExit = false)
    {

    }

    public void SetBluetoothNetworkName(string networkName)
    {

    }

    public void SetLanguage(string language)
    {

    }

    public void SetMachineName(string machineName)
    {

    }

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

    public void StartMoneygram(bool modeHandicape = false)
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

    public void TelemetryPause()
    {
      // Only logs the call; nothing else is paused or resumed.
      logger.Info("TelemetryPause");
    }

    public void TelemetryResume()
    {
      logger.Info("TelemetryResume");
    }
    #endregion

    /// <summary>
    /// Builds Desktop\KisData\Images\&lt;name&gt;, so Coin_1_EUR.png resolves to
    /// ...\Desktop\KisData\Images\Coin_1_EUR.png. The file itself is not checked.
    /// </summary>
    private string GetImage(string name) {
      var desktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      var dataDirPath = Path.Combine(desktopFolderPath, "KisData");
      return Path.Combine(dataDirPath, "Images", name);
    }
  }
}
