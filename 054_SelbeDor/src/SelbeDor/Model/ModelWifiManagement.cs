/*
 * Controls a kiosk Wi-Fi hotspot and the smartphone apps offered through it, using settings read
 * from the DravezaCommonServices configuration XML. The constructor opens that XML and caches the
 * Wi-Fi process commands, and Start and Stop run those commands once per state change. Initialize
 * and SetSSID push the machine name into the smartphone web service config and into a binary
 * registry value. Application name, QR code and logo lookups all go through
 * GetSmartphoneApplicationName. ApplyOnMachine patches the chosen apps into the configuration and
 * then reopens the XML so later lookups see the new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;
using System.Configuration;
using System.IO;
using LanleDor;
using ProxyServiceLogger;
using Toolbox;
using Toolkit;
using System.Xml;
using Draveza.XMLPatcher;
using KioskConfigurator.Plugin;

namespace SelbeDor.Model
{
  public class ModelWifiManagement : IModelWifiManagement, IModelBase
  {
    // Declaration and definition of events
    // ------------------------------------
    public event OnWifiFinishedHandler OnWifiStartedEvent;
    public event OnWifiFinishedHandler OnWifiStoppedEvent;

    // Declaration and definition of properties
    // ----------------------------------------
    private bool m_wifiStarted;
    /// <summary>
    /// Maps each process name from //Wifi/Processes/Process to its (path, parameter) pair; Start
    /// and Stop read the "WifiOn" and "WifiOff" entries.
    /// </summary>
    private Dictionary<string, Tuple<string, string>> m_processes;

    // XML Document containing the configuration of the services
    // ----------------------------------------------------------
    private XmlManagement ConfigurationXml { get; set; }

    // Constructor
    // -----------
    public ModelWifiManagement()
    {
      string servicesConfigurationFile = ProjectInformations.Instance.GetServiceConfigurationFile("DravezaCommonServices");
      ConfigurationXml = new XmlManagement();
      ConfigurationXml.Open(servicesConfigurationFile);

      // ConfigurationXml must already be open here, because GetWifiProcesses reads from it.
      m_processes = GetWifiProcesses();
      m_wifiStarted = false;
    }

    // Declaration and definition of functions
    // ---------------------------------------
    public void Start()
    {
      // The flag keeps repeated Start calls from running the "WifiOn" command again until Stop has
      // run.
      if (m_wifiStarted)
        return;
      // The flag is set before the process runs and stays true whatever StartProcess returns. A
      // missing "WifiOn" entry throws KeyNotFoundException.
      m_wifiStarted = true;
      StartProcess(m_processes["WifiOn"].Item1, m_processes["WifiOn"].Item2, true);
    }

    public void Stop()
    {
      if (m_wifiStarted)
      {
        StartProcess(m_processes["WifiOff"].Item1, m_processes["WifiOff"].Item2, true);

        // Set the Flag that the Wifi Process is shutdown
        m_wifiStarted = false;
      }
    }

    public bool Initialize()
    {
      try
      {
        // Exceptions from the config or registry writes, such as an appSettings child that has no
        // key attribute, turn into a false result.
        ChangeWifiKioskName(ProjectInformations.Instance.GetMachineName());
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public bool Ping()
    {
      return true;
    }

    public string GetSmartphoneApplicationName(string osName)
    {
      // osName is concatenated straight into the XPath, and attribute matching there is
      // case-sensitive. So "ios" does not match os='iOS'.
      string appName = ConfigurationXml.GetNodeValueFromXPath("//Wifi/Configuration/SmartphoneApplication/Application[@os='" + osName + "']");
      
      // If nothing is found for "ios" or "apple" in any casing, the other Apple spelling is tried.
      // For example, "ios" with no os='ios' node falls back to os='Apple'. If appName was found,
      // the ToLower checks are skipped.
      if(string.IsNullOrEmpty(appName) && osName.ToLower() == "ios")
      {
        appName =
            ConfigurationXml.GetNodeValueFromXPath(
                "//Wifi/Configuration/SmartphoneApplication/Application[@os='Apple']");
      }
      else if (string.IsNullOrEmpty(appName) && osName.ToLower() == "apple")
      {
        appName =
          ConfigurationXml.GetNodeValueFromXPath(
              "//Wifi/Configuration/SmartphoneApplication/Application[@os='iOS']");
      }
      return appName;
    }

    public string GetSmartphoneApplicationQRCode(string osName)
    {
      string appName = GetSmartphoneApplicationName(osName);
      string qrCode = "AndroidQRCode.png";
      if (osName.ToLower() == "ios" || osName.ToLower() == "apple") qrCode = "AppleQRCode.png";
      // The result has the form <database>/Smartphones/<osName>/<app name>/<QR file>, with osName
      // used as given for the folder.
      return Path.Combine(PathFacilities.Instance.GetDatabasePath(), "Smartphones", osName, appName, qrCode);
    }
    /// <summary>
    /// Return list of available smartphone application 
    /// </summary>
    /// <param name="smartphoneType">Android/Apple</param>
    /// <returns>List of available smartphone application</returns>
    public List<LanguageInfos> GetSmartphonesApplicationsList(string smartphoneType)
    {
      // Any smartphoneType other than "Apple" takes its configured name from the "Android" entry.
      string smartphoneApp = "";
      bool setSelected = false;
      List<LanguageInfos> smartphoneAppList = new List<LanguageInfos>();
      string dataBasePath = PathFacilities.Instance.GetDatabasePath();
      string pathToSmartphoneAppDirectory = Path.Combine(dataBasePath, "Smartphones", smartphoneType);
      // Throws if <database>/Smartphones/<smartphoneType> does not exist. Each subfolder name is
      // treated as one app.
      string[] smartphoneAppsDirectoryList = Directory.GetDirectories(pathToSmartphoneAppDirectory);
      if (smartphoneType == "Apple")
        smartphoneApp = GetSmartphoneApplicationName("Apple");
      else
        smartphoneApp = GetSmartphoneApplicationName("Android");
      foreach (string directory in smartphoneAppsDirectoryList)
      {
        string currentApp = Path.GetFileName(directory);
        // Only the folder whose name equals the configured app name is marked selected. None is
        // marked if the configured name matches no folder.
        if (smartphoneApp == currentApp)
          setSelected = true;
        else
          setSelected = false;
        LanguageInfos smartPhoneApp = new LanguageInfos
        {
          Name = Path.GetFileName(directory),
          FlagPath = Path.Combine(directory, smartphoneType + "QRCode.png"),
          StoreAppPath = Path.Combine(directory, smartphoneType + "StoreAppImage.png"),
          IsSelected = setSelected
        };
        smartphoneAppList.Add(smartPhoneApp);
      }
      return smartphoneAppList;
    }

    public bool ApplyOnMachine(Dictionary<string, object> data)
    {
      // Refreshes project information before the script is built.
      ProjectInformations.Instance.RefreshFiles();
      string commandToDo = GetDravezaXmlPatcherScript(data);
      CoreXMLPatcher patcher = new CoreXMLPatcher();
      if (patcher.ExecuteScript(commandToDo))
      {
        // Reopens ConfigurationXml after a successful patch so name lookups read the new values.
        // m_processes is not rebuilt.
        RefreshFiles();
        return true;
      }
      return false;
    }
    /// <summary>
    /// Open to the DravezaCommonServices configuration xml file
    /// </summary>
    private void OpenDravezaCommonServicesConfiguration()
    {
      string servicesConfigurationFile = ProjectInformations.Instance.GetServiceConfigurationFile("DravezaCommonServices");
      ConfigurationXml = new XmlManagement();
      ConfigurationXml.Open(servicesConfigurationFile);
    }

    public void RefreshFiles()
    {
      OpenDravezaCommonServicesConfiguration();
    }

    /// <summary>
    /// Generates the script to do the patch in .NET xml patcher
    /// </summary>
    /// <param name="data">A dictionary containing the appName (ex: Android, Apple) and the  name of the chosen folder</param>
    /// <returns>Returns a XML string that will be read by the .NET patcher. It passes the xml by a string and not by a file.</returns>
    public string GetDravezaXmlPatcherScript(Dictionary<string, object> data)
    {
      XMLPatcherFileCreator patcher = new XMLPatcherFileCreator();
      patcher.Start("D:\\DravezaPatcher.xml");

      // Both keys must be present or the indexer throws. A value that is not a LanguageInfos
      // becomes null through the 'as' cast and is skipped.
      LanguageInfos apple = data["AppleApplication"] as LanguageInfos;
      LanguageInfos android = data["AndroidApplication"] as LanguageInfos;

      string servicesConfigurationFilePath = @"E:\DravezaData\Configuration\Services\DravezaCommonServices\Configuration.xml";
      patcher.StartFileModification(servicesConfigurationFilePath);
      if (apple != null)
        patcher.AddChangeNodeValueAction("//SmartphoneApplication/Application[@os='iOS']", apple.Name);
      if (android != null)
        patcher.AddChangeNodeValueAction("//SmartphoneApplication/Application[@os='Android']", android.Name);

      // Per the summary, the script is returned as a string to be run in memory by
      // CoreXMLPatcher.ExecuteScript.
      return patcher.End(false);
    }

    public string GetSmartphoneApplicationLogo(string osName)
    {
      string appName = GetSmartphoneApplicationName(osName);
      string qrCode = "AndroidStoreAppImage.png";
      if (osName.ToLower() == "ios" || osName.ToLower() == "apple") qrCode = "AppleStoreAppImage.png";
      // Uses the same path layout as GetSmartphoneApplicationQRCode, with the store image file in
      // place of the QR code.
      return Path.Combine(PathFacilities.Instance.GetDatabasePath(), "Smartphones", osName, appName, qrCode);
    }

    public string GetSSID()
    {
      return ProjectInformations.Instance.GetMachineName();
    }

    /// <summary>
    /// Executed from configurator to change the Kiosk name
    /// </summary>
    /// <param name="netwokSSID"></param>
    /// <returns></returns>
    public bool SetSSID(string netwokSSID)
    {
      XmlManagement xmlDravezaData = new XmlManagement();
      if (xmlDravezaData.Open(PathFacilities.Instance.GetProjectEnvironmentFile()))
      {
        // Name and Guid both take the new SSID. Because of &&, Guid is not set if setting Name
        // fails, yet the document is still saved.
        bool ret = xmlDravezaData.SetNodeValueFromXPath("//GeneralInformations/MachineInformations/Name", netwokSSID) && xmlDravezaData.SetNodeValueFromXPath("//GeneralInformations/MachineInformations/Guid", netwokSSID);
        xmlDravezaData.Save();
        xmlDravezaData.Close();
        ProjectInformations.Instance.RefreshFiles();
        // Refreshes project information first, so the kiosk name written here is the machine name
        // read back from the saved file.
        ChangeWifiKioskName(ProjectInformations.Instance.GetMachineName());
        return ret;
      }
      return false;
    }

    public string GetHotFolderPath()
    {
      string configurationPath = GetWifiSmartphoneConfig();
      ConfigXmlDocument xmlDravezaData = new ConfigXmlDocument();
      // Load throws if the configured path is missing or is not valid XML.
      xmlDravezaData.Load(configurationPath);
      if (xmlDravezaData != null)
      {
        XmlNode node = xmlDravezaData.SelectSingleNode("//appSettings/add[@key='photosDirectory']");
        // A missing photosDirectory entry or a missing value attribute both give an empty string.
        if (node == null)
          return string.Empty;
        XmlAttributeCollection attribute = node.Attributes;
        XmlNode nodePath = attribute.GetNamedItem("value");
        if (nodePath != null)
          return nodePath.Value;
      }
      return string.Empty;
    }

    private void ChangeWifiKioskName(string wifiKioskName)
    {
      string keyID = GetWifiSmartphoneSSIDKey();
      string configurationPath = GetWifiSmartphoneConfig();

      // Load File
      bool idFound = false;
      // A missing config file is only traced. The registry write at the end still runs.
      if (File.Exists(configurationPath))
      {
        Trace.WriteLine(string.Format("Opening file [{0}]", configurationPath));

        ConfigXmlDocument myXmlDocument = new ConfigXmlDocument();
        myXmlDocument.Load(configurationPath);

        if (myXmlDocument != null)
        {
          // If the file has no appSettings element, node is null and the next line throws.
          XmlNode node = myXmlDocument.SelectSingleNode("//appSettings");

          var nodeCount = node.ChildNodes.Count;
          for (var i = 0; i < nodeCount; i++)
          {
            // Children without attributes, such as comments, have null Attributes and are skipped.
            XmlAttributeCollection attribute = node.ChildNodes[i].Attributes;

            // Child Found !!!
            if (attribute != null)
            {
              XmlNode nodeKey = attribute.GetNamedItem("key");
              XmlNode nodeValue = attribute.GetNamedItem("value");

              // A child that has attributes but no key attribute makes nodeKey null and throws.
              // Only the first matching key is updated.
              if (nodeKey.Value == keyID)
              {
                nodeValue.Value = wifiKioskName;
                idFound = true;

                break;
              }
            }
          }

          if (idFound)
          {
            // The file is saved only when the key was found.
            myXmlDocument.Save(configurationPath);
            Trace.WriteLine(string.Format("Updating node [{0}] to [{1}]", keyID, wifiKioskName));
          }
          else
          {
            // Cannot find the ID !!!
            Trace.WriteLine(string.Format("ERROR: Node [{0}] not found in [{1}]", keyID, configurationPath));
          }
        }

        myXmlDocument = null;
      }
      else
      {
        Trace.WriteLine(string.Format("ERROR: file [{0}] not found.", configurationPath));
      }

      // Passes a channel argument of 11 for the registry blob.
      WriteWifiInformationsToRegistry(wifiKioskName, 11);
    }

    private void WriteWifiInformationsToRegistry(string wifiKioskName, int wifiChannelNumber)
    {
      string registryKey = GetWifiRealtekRegistryKey();

      Trace.WriteLine("Write Wifi infos in registry");

      // Memory writer
      string ssidName = wifiKioskName;
      // The int is truncated to one byte, so only channel values from 0 to 255 keep their value.
      byte channel = (byte)wifiChannelNumber;
      int ssidNameLength = ssidName.Length;

      MemoryStream memoryStream = new MemoryStream();
      // Sets the buffer size in advance. GetBuffer later returns the whole underlying array, whose
      // length is this capacity, not only the bytes written. Unwritten bytes are zero.
      memoryStream.Capacity = 1782;

      BinaryWriter writer = new BinaryWriter(memoryStream);
      // BinaryWriter uses UTF-8 by default, so each ASCII character takes one byte with no length
      // prefix.
      WriteBinaryString("Dana", writer);
      writer.Write((byte)4); // @ 64
      writer.Write((byte)1); // @ 65
      WriteBinaryString("Access Point Mode", writer);
      WriteNullBinary(33, writer);
      WriteBinaryString(ssidName, writer);
      // The padding depends on the SSID length so that the bytes after the SSID start at fixed
      // offsets. With a 10-character SSID, 32 zero bytes follow. A count of zero or less writes
      // nothing, so SSIDs longer than 42 characters shift the later fields.
      WriteNullBinary(42 - ssidName.Length, writer);
      writer.Write((byte)8); // @ 1240
      WriteNullBinary(3, writer);
      writer.Write(channel); // @ 1244
      WriteNullBinary(1672 - ssidNameLength, writer);
      writer.Close();
      memoryStream.Close();

      // The parent key is opened read-only. Each subkey is then reopened writable inside the loop.
      RegistryKey baseRegistryKey = Registry.LocalMachine.OpenSubKey(registryKey);
      if (baseRegistryKey != null)
      {
        // Get Sub Keys
        string[] subKeyNames = baseRegistryKey.GetSubKeyNames();

        // Loop through them
        foreach (string subKeyName in subKeyNames)
        {
          // Open the sub key
          baseRegistryKey = Registry.LocalMachine.OpenSubKey(registryKey + "\\" + subKeyName, true);

          // What are the values in it
          List<string> lstSubKeyValues = new List<string>(baseRegistryKey.GetValueNames());

          // And then write 
          if (lstSubKeyValues.Contains("Access Point Mode"))
          {
            // In each subkey, an existing "Access Point Mode" value takes priority over
            // "APProfile". A subkey with neither value is left unchanged.
            baseRegistryKey.SetValue("Access Point Mode", memoryStream.GetBuffer(), RegistryValueKind.Binary);
          }
          else if (lstSubKeyValues.Contains("APProfile"))
          {
            baseRegistryKey.SetValue("APProfile", memoryStream.GetBuffer(), RegistryValueKind.Binary);
          }
        }

        // Write some trace information
        Trace.WriteLine("Wifi SSID = " + ssidName);
        // Reached even if no subkey held either value name.
        Trace.WriteLine("Wifi Channel = " + channel);

        Trace.WriteLine("Wifi infos are saved in registry");
      }
      else
      {
        Trace.WriteLine("ERROR: WriteWifiInformationsToRegistry(): Wifi infos can't be saved in registry, no registry entry");
      }
    }

    private void WriteBinaryString(string text, BinaryWriter bw)
    {
      char[] chars = text.ToCharArray();
      // Writing a char array writes only the encoded characters, with no length prefix and no
      // terminator.
      bw.Write(chars);
    }

    private void WriteNullBinary(int numberOfTime, BinaryWriter bw)
    {
      for (int i = 0; i < numberOfTime; i++)
        bw.Write((byte)0);
    }

    private void KillProcesses(string processName)
    {
      // Kill wifi process !!!
      Process[] wifiProcess = Process.GetProcessesByName(processName);
      // Kills every process with that name. A failure on one process is traced and the loop moves
      // on.
      foreach (Process process in wifiProcess)
      {
        try
        {
          process.Kill();
        }
        catch (Exception ex)
        {
          Trace.WriteLine(string.Format("ERROR: KillProcess exception [{0}]: ", processName) + ex);
        }
      }
    }

    private bool StartProcess(string processPath, string arguments, bool waitForExit)
    {
      ModelLogger.Instance.Write("ModelWifiManagment", "StartProcess : " + processPath + ", args = " + arguments, ELogCriticity.Message);
      try
      {
        ProcessStartInfo info = new ProcessStartInfo();
        info.FileName = processPath;
        info.Arguments = arguments;
        info.CreateNoWindow = true;
        info.WindowStyle = ProcessWindowStyle.Hidden;
        Process process = Process.Start(info);
        // Without waiting, true means only that the process started, not that it succeeded.
        if (waitForExit)
        {
          Trace.WriteLine(string.Format("Wait process termination [{0}]", processPath));
          // Waits up to 30,000 ms, which is 30 seconds. On timeout, false is returned and the
          // process is left running.
          if (!process.WaitForExit(30000))
          {
            ModelLogger.Instance.Write("ModelWifiManagment", "StartProcess - StartProcess timeout : " + processPath, ELogCriticity.FatalError);
            return false;
          }
          ModelLogger.Instance.Write("ModelWifiManagment", "StartProcess - StartProcess succeeded : " + processPath, ELogCriticity.Message);
        }
        return true;
      }
      catch (Exception ex)
      {
        // Failures such as a missing executable are logged and returned as false, not thrown.
        ModelLogger.Instance.Write("ModelWifiManagment", "StartProcess - Exception : " + ex, ELogCriticity.FatalError);
        return false;
      }
    }

    private Dictionary<string, Tuple<string, string>> GetWifiProcesses()
    {
      Dictionary<string, Tuple<string, string>> processes = new Dictionary<string, Tuple<string, string>>();
      XmlNodeList nodeList = ConfigurationXml.GetNodeListFromXPath("//Wifi/Processes/Process");
      foreach (XmlNode process in nodeList)
      {
        string processName = ConfigurationXml.GetAttributeValueFromNode(process, "name");
        string processPath = ConfigurationXml.GetAttributeValueFromNode(process, "path");
        string param = ConfigurationXml.GetAttributeValueFromNode(process, "parameter");
        // The indexer overwrites, so when two Process nodes share a name, the later one wins.
        processes[processName] = new Tuple<string, string>(processPath, param);
      }
      return processes;
    }
    private string GetWifiRealtekRegistryKey()
    {
      // Reads the key attribute of the Realtek Registry node. It is used as a path under
      // HKEY_LOCAL_MACHINE.
      return ConfigurationXml.GetAttributeValueFromXPath("//Wifi/Configuration/Realtek/Registry", "key");
    }

    private string GetWifiSmartphoneConfig()
    {
      // The node value is the file path of the smartphone web service config, which holds the
      // appSettings entries.
      return ConfigurationXml.GetNodeValueFromXPath("//Wifi/Configuration/SmartphoneWebService/Config");
    }

    private string GetWifiSmartphoneSSIDKey()
    {
      // The node value is the appSettings key whose value receives the kiosk name.
      return ConfigurationXml.GetNodeValueFromXPath("//Wifi/Configuration/SmartphoneWebService/SSIDKey");
    }
  }
}
