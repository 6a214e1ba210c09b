/*
 * Reads project settings from two XML files, an environment file and an operator file, and exposes
 * them as getters through a shared instance that is created on first use. RefreshFiles runs from
 * the constructor and opens the environment file first, because that file names the operator whose
 * Operator.xml is opened next. Each getter then queries one of the loaded documents by XPath. Most
 * string getters pass the result through PathFacilities.Instance.ReplaceVariables, while some
 * return the raw node text. Several methods also build and probe configuration paths on disk,
 * choosing between operator-specific, static and default service locations, and two methods act on
 * the machine itself.
 */
using System;
using System.IO;
using Toolkit;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace Toolbox
{
    public class ProjectInformations
    {
        /// <summary>
        /// Values for the type attribute of the NetworkConnection element. GetNetworkConnectionType
        /// matches the names case-insensitively and returns None when the attribute is empty.
        /// </summary>
        public enum ENetworkConnectionType
        {
            None = 0,
            Lan,
            Modem3G
        }

        private static ProjectInformations m_instance = null;
        /// <summary>
        /// The instance is built on the first read and reused afterwards. Because the constructor
        /// is public, callers can still create separate instances that read the files on their own.
        /// </summary>
        public static ProjectInformations Instance
        {
            get
            {
                if (m_instance == null)
                    m_instance = new ProjectInformations();
                return m_instance;
            }
        }

        /// <summary>
        /// Both documents are replaced with new objects, not reloaded in place, each time
        /// RefreshFiles runs.
        /// </summary>
        private XmlManagement EnvironmentXml { get; set; }
        private XmlManagement OperatorXml { get; set; }

        public ProjectInformations()
        {
            RefreshFiles();
        }

        /// <summary>
        /// Prefixes the key with // so that the name matches an element at any depth. For example,
        /// "Localization/Menu" becomes the XPath //Localization/Menu, and the text found then goes
        /// through ReplaceVariables.
        /// </summary>
        private string EnvironmentGetKeyValue(string sKeyName)
        {
            return PathFacilities.Instance.ReplaceVariables(EnvironmentXml.GetNodeValueFromXPath("//" + sKeyName));
        }

        private string EnvironmentGetKeyAttributeValue(string sKeyName, string sKeyAttributeName)
        {
            return PathFacilities.Instance.ReplaceVariables(EnvironmentXml.GetAttributeValueFromXPath("//" + sKeyName, sKeyAttributeName));
        }

        /// <summary>
        /// Same lookup as EnvironmentGetKeyValue, but against the operator document.
        /// </summary>
        private string OperatorGetKeyValue(string sKeyName)
        {
            return PathFacilities.Instance.ReplaceVariables(OperatorXml.GetNodeValueFromXPath("//" + sKeyName));
        }

        private string OperatorGetKeyAttributeValue(string sKeyName, string sKeyAttributeName)
        {
            return PathFacilities.Instance.ReplaceVariables(OperatorXml.GetAttributeValueFromXPath("//" + sKeyName, sKeyAttributeName));
        }

        public string GetLogsPath()
        {
            return EnvironmentGetKeyAttributeValue("Logs", "path");
        }

        public int GetLogsLevel()
        {
            // Convert.ToInt32 throws FormatException when the level attribute text is not a whole
            // number.
            return Convert.ToInt32(EnvironmentGetKeyAttributeValue("Logs", "level"));
        }

        public string GetStatisticsPath()
        {
            return EnvironmentGetKeyValue("StatisticsPath");
        }

        public string GetCustomerPath()
        {
            return EnvironmentGetKeyValue("CustomerPath");
        }

        public string GetDefaultLanguage()
        {
            return OperatorGetKeyValue("DefaultLanguage");
        }

        public string GetIhmTechLanguage()
        {
            return OperatorGetKeyValue("IhmTechLanguage");
        }

        /// <summary>
        /// Reads both parts of //Money/Symbol from the operator document without ReplaceVariables.
        /// bool.Parse accepts only true or false, ignoring case, and throws for any other text.
        /// </summary>
        public string GetMoneySymbol(out bool isBeforePrice)
        {
            string sPath = "//Money/Symbol";
            isBeforePrice = bool.Parse(OperatorXml.GetAttributeValueFromXPath(sPath, "isBeforePrice"));
            return OperatorXml.GetNodeValueFromXPath(sPath);
        }

        public Tuple<string, string> GetMoneyConfiguration()
        {
            string sPath = "//Money/Configuration";
            // Item1 is the type attribute and Item2 the id attribute of //Money/Configuration.
            return new Tuple<string, string>(OperatorXml.GetAttributeValueFromXPath(sPath, "type"), OperatorXml.GetAttributeValueFromXPath(sPath, "id"));
        }

        /// <summary>
        /// Joins the Localization path attribute with the text of the child element named by
        /// sLocalizationType, after %APPNAME% in that text is replaced. For example, a child text
        /// of %APPNAME%\Texts with sApplicationName App1 gives &lt;path&gt;\App1\Texts.
        /// </summary>
        public string GetLocalizationPath(string sLocalizationType, string sApplicationName)
        {
            string sPath = EnvironmentGetKeyAttributeValue("Localization", "path");
            string sType = EnvironmentGetKeyValue("Localization/" + sLocalizationType);
            sType = sType.Replace("%APPNAME%", sApplicationName);

            return Path.Combine(sPath, sType);
        }

        public string GetLocalizationPath()
        {
            return EnvironmentGetKeyAttributeValue("Localization", "path");
        }

        public string GetBiometricDevicesPath()
        {
            return EnvironmentGetKeyAttributeValue("BiometricDevices", "path");
        }

        /// <summary>
        /// Selects the Device element whose name attribute equals sBiometricDeviceName and joins
        /// its raw text, without ReplaceVariables, to the BiometricDevices path attribute.
        /// </summary>
        public string GetBiometricDevicePath(string sBiometricDeviceName)
        {
            string sPath = GetBiometricDevicesPath();
            string sXPath = "//BiometricDevices/Device[@name='" + sBiometricDeviceName + "']";
            string sDevicePath = EnvironmentXml.GetNodeValueFromXPath(sXPath);
            return Path.Combine(sPath, sDevicePath);
        }

        public int GetServiceGuidFromName(string sName)
        {
            // Opens the ServicesController configuration file afresh on each call instead of using
            // the loaded documents. It returns -1 when that file cannot be opened; otherwise the
            // guid attribute of the matching Service element is converted to int.
            string sDravezaDatas = PathFacilities.Instance.GetServiceConfigurationFile("ServicesController");
            XmlManagement XmlManager = new XmlManagement();
            if (XmlManager.Open(sDravezaDatas))
            {
                string sXPath = "//Services/Service[@name='" + sName + "']";
                return Convert.ToInt32(XmlManager.GetAttributeValueFromXPath(sXPath, "guid"));
            }
            else
            {
                return -1;
            }
        }

        public string GetApplicationRelease()
        {
            return PathFacilities.Instance.ReplaceVariables(EnvironmentXml.GetNodeValueFromXPath("//GeneralInformations/ApplicationInformations/Version"));
        }

        public string GetTelemetryVersion()
        {
            return PathFacilities.Instance.ReplaceVariables(EnvironmentXml.GetNodeValueFromXPath("//GeneralInformations/ApplicationInformations/TelemetryVersion"));
        }

        public string GetTelemetryType()
        {
            // Unlike its neighbours, returns the node text without passing it through
            // ReplaceVariables.
            return EnvironmentXml.GetNodeValueFromXPath("//GeneralInformations/ApplicationInformations/TelemetryType");
        }

        public string GetMachineName()
        {
            return PathFacilities.Instance.ReplaceVariables(EnvironmentXml.GetNodeValueFromXPath("//GeneralInformations/MachineInformations/Name"));
        }

        public string GetMachineGuid()
        {
            return PathFacilities.Instance.ReplaceVariables(EnvironmentXml.GetNodeValueFromXPath("//GeneralInformations/MachineInformations/Guid"));
        }

        public string GetApplicationName()
        {
            return PathFacilities.Instance.ReplaceVariables(EnvironmentXml.GetNodeValueFromXPath("//GeneralInformations/ApplicationInformations/Name"));
        }

        public string GetPhoneNumber()
        {
            return PathFacilities.Instance.ReplaceVariables(OperatorXml.GetNodeValueFromXPath("//OperatorInformations/PhoneNumber"));
        }

        public string GetOperatorName()
        {
            // Read from the environment document, not the operator one, because RefreshFiles uses
            // this name to locate Operator.xml before OperatorXml is loaded.
            return EnvironmentXml.GetNodeValueFromXPath("//Operator");
        }

        public string GetOperatorId()
        {
            return OperatorXml.GetNodeValueFromXPath("//OperatorInformations/Id");
        }

        public string GetOperatorConfiguration()
        {
            return OperatorXml.GetNodeValueFromXPath("//OperatorInformations/Configuration");
        }

        public string GetOperatorConfigurationPath()
        {
            // The operator Id and Configuration name from the operator document select the
            // configuration folder; the service and configuration lookups below rebuild the same
            // pair.
            string sOperatorName = GetOperatorId();
            string sConfigurationName = GetOperatorConfiguration();
            return PathFacilities.Instance.GetOperatorConfigurationPath(sOperatorName, sConfigurationName);
        }

        public string GetOperatorReturnEMail()
        {
            return OperatorXml.GetNodeValueFromXPath("//OperatorInformations/EMailInformations/ReturnEmail");
        }

        public string GetOperatorSmtpServer()
        {
            return OperatorXml.GetNodeValueFromXPath("//OperatorInformations/EMailInformations/Smtp/Server");
        }

        public string GetOperatorSmtpPort()
        {
            return OperatorXml.GetNodeValueFromXPath("//OperatorInformations/EMailInformations/Smtp/Port");
        }

        public string GetOperatorSmtpLogin()
        {
            return OperatorXml.GetNodeValueFromXPath("//OperatorInformations/EMailInformations/Smtp/Login");
        }

        public string GetOperatorSmtpPassword()
        {
            return OperatorXml.GetNodeValueFromXPath("//OperatorInformations/EMailInformations/Smtp/Password");
        }

        /// <summary>
        /// Looks for searchedFile in three places in order: the operator configuration's
        /// Services/&lt;serviceName&gt; folder, then the static configuration folder of the
        /// service, then the default service configuration folder. The first two are used only when
        /// the file exists there. The last path is returned without any check, so a caller always
        /// gets a path back.
        /// </summary>
        public string GetServiceConfigurationSpecificFile(string serviceName, string searchedFile)
        {
            string sOperatorName = GetOperatorId();
            string sConfigurationName = GetOperatorConfiguration();
            string servicesPath = Path.Combine(PathFacilities.Instance.GetOperatorConfigurationPath(sOperatorName, sConfigurationName), "Services");
            if (Directory.Exists(servicesPath))
            {
                string serviceConfigPath = Path.Combine(servicesPath, serviceName);
                if (Directory.Exists(serviceConfigPath))
                {
                    string servicesConfigFile = Path.Combine(serviceConfigPath, searchedFile);
                    if (File.Exists(servicesConfigFile))
                        return servicesConfigFile;
                }
            }
            string serviceStaticPath = PathFacilities.Instance.GetStaticServiceConfigurationPath(serviceName);
            if (Directory.Exists(serviceStaticPath))
            {
                string servicesConfigFile = Path.Combine(serviceStaticPath, searchedFile);
                if (File.Exists(servicesConfigFile))
                {
                    return servicesConfigFile;
                }
            }
            // Fallback when neither earlier location holds the file; nothing here tests whether it
            // exists.
            string pathFolder = PathFacilities.Instance.GetServiceConfigurationPath(serviceName);
            return Path.Combine(pathFolder, searchedFile);
        }

        /// <summary>
        /// True only when the operator's Services/&lt;serviceName&gt; folder exists, which is the
        /// first location GetServiceConfigurationSpecificFile checks. Whether that folder holds any
        /// file is not tested.
        /// </summary>
        public bool IsServiceConfigurationOverriden(string serviceName)
        {
            string sOperatorName = GetOperatorId();
            string sConfigurationName = GetOperatorConfiguration();
            string servicesPath = Path.Combine(PathFacilities.Instance.GetOperatorConfigurationPath(sOperatorName, sConfigurationName), "Services");
            if (Directory.Exists(servicesPath))
            {
                string serviceConfigPath = Path.Combine(servicesPath, serviceName);
                return Directory.Exists(serviceConfigPath);
            }
            return false;
        }

        /// <summary>
        /// Returns the operator's Services/&lt;serviceName&gt; path whenever the Services folder
        /// exists, even when the service folder itself does not. Otherwise it returns an empty
        /// string.
        /// </summary>
        public string GetOperatorServiceConfigurationPath(string serviceName)
        {
            string sOperatorName = GetOperatorId();
            string sConfigurationName = GetOperatorConfiguration();
            string servicesPath = Path.Combine(PathFacilities.Instance.GetOperatorConfigurationPath(sOperatorName, sConfigurationName), "Services");
            if (Directory.Exists(servicesPath))
            {
                return Path.Combine(servicesPath, serviceName);
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike the service lookup, this has no fallback. It returns the empty string when the
        /// operator configuration folder or the named file is missing.
        /// </summary>
        public string GetOperatorConfigurationSpecificFile(string configurationName)
        {
            string sOperatorName = GetOperatorId();
            string sConfigurationName = GetOperatorConfiguration();
            string configurationsPath = PathFacilities.Instance.GetOperatorConfigurationPath(sOperatorName, sConfigurationName);
            if (Directory.Exists(configurationsPath))
            {
                string servicesConfigFile = Path.Combine(configurationsPath, configurationName);
                if (File.Exists(servicesConfigFile))
                    return servicesConfigFile;
            }
            return string.Empty;
        }

        public string GetServiceConfigurationFile(string serviceName)
        {
            return GetServiceConfigurationSpecificFile(serviceName, "Configuration.xml");
        }

        public string GetDateFormat()
        {
            // Returns the raw formatDate attribute of the DateTime element; GetTimeFormat reads
            // formatTime from the same element.
            return EnvironmentXml.GetAttributeValueFromXPath("//DateTime", "formatDate");
        }

        public string GetTimeFormat()
        {
            return EnvironmentXml.GetAttributeValueFromXPath("//DateTime", "formatTime");
        }

        public double GetConversionMillimetresPixelsX()
        {
            return 1.1980487804;
        }

        public double GetConversionMillimetresPixelsY()
        {
            return 1.2051612903;
        }

        public string GetServicesControllerCommandLine()
        {
            // Path.Combine throws ArgumentNullException when the KISBINARIES environment variable
            // is not set.
            string AppExec = System.Environment.GetEnvironmentVariable("KISBINARIES");
            AppExec = Path.Combine(AppExec, "Project\\Services\\ServicesController\\Bin");
            AppExec = Path.Combine(AppExec, "ServicesController.exe");
            return AppExec;
        }

        //  return true si version >=, false sinon
        public bool IsVersionGreaterOrEqual(string sVersion)
        {
            // An empty or * argument always passes. Otherwise sVersion is the required minimum and
            // GetApplicationRelease gives the current version. Up to three dot-separated parts are
            // compared as integers from left to right, and a * part in sVersion accepts everything
            // from that position on.
            if ((sVersion == "*") || (sVersion == ""))
                return true;

            string sApplicationVersion =  GetApplicationRelease();
            string[] arrApplicationVersion = sVersion.Split('.');
            string[] arrCurrentVersion = sApplicationVersion.Split('.');

            // version minimum=*; bypass
            if (arrApplicationVersion[0] == "*")
                return true;

            // A larger first part in the current version returns true without checking the
            // other parts.
            if (Convert.ToInt32(arrCurrentVersion[0]) < Convert.ToInt32(arrApplicationVersion[0]))
                return false;
            else if (Convert.ToInt32(arrCurrentVersion[0]) > Convert.ToInt32(arrApplicationVersion[0]))
                return true;
            else
            {
                // version 1 ok
                // version 2 à vérifier
                if (arrApplicationVersion[1] == "*")
                    return true;

                // Example: required 2.* against current 2.5.9 never reaches here, because the *
                // check above returns true once the first parts are equal.
                if (Convert.ToInt32(arrCurrentVersion[1]) < Convert.ToInt32(arrApplicationVersion[1]))
                    return false;
                else if (Convert.ToInt32(arrCurrentVersion[1]) > Convert.ToInt32(arrApplicationVersion[1]))
                    return true;
                else
                {
                    // version 2 ok
                    // version 3 à vérifier
                    if (arrApplicationVersion[2] == "*")
                        return true;

                    // Only a smaller third part fails, so an equal or larger one passes. For
                    // example, required 1.4.2 against current 1.4.0 returns false, and against
                    // 1.4.7 returns true. Any fourth part is ignored.
                    if (Convert.ToInt32(arrCurrentVersion[2]) < Convert.ToInt32(arrApplicationVersion[2]))
                        return false;
                    else
                    {
                        // version 3 ok
                        return true;
                    }
                }
            }
        }

        public void ShutdownOrRebootMachine(bool bReboot)
        {
            // ShutdownOrRebootWindows applies forcing flags, so open applications are not given
            // the chance to cancel.
            ShutdownRebootWindows.ShutdownOrRebootWindows(bReboot);
        }

        public bool IsMachineLocked()
        {
            return false;
        }

        public void CommitMachine()
        {
            // Process.Start returns once the batch file is launched; this method does not wait for
            // it to finish or read its exit code.
            Process.Start("C:\\Windows\\System32\\Commit.bat");
        }

        public ENetworkConnectionType GetNetworkConnectionType()
        {
            string sConnectionType = EnvironmentXml.GetAttributeValueFromXPath("//NetworkConnection", "type");
            if (string.IsNullOrEmpty(sConnectionType)) return ENetworkConnectionType.None;
            // Enum.Parse with ignoreCase true maps text such as lan to Lan. Text that names no
            // member throws ArgumentException.
            return (ENetworkConnectionType)Enum.Parse(typeof(ENetworkConnectionType), sConnectionType, true);
        }

        /// <summary>
        /// Order matters here: GetOperatorName reads EnvironmentXml, so the environment file must
        /// be open before the operator path can be built. If the environment file fails to open,
        /// OperatorXml keeps its previous value, which is null after the constructor's first call.
        /// </summary>
        public void RefreshFiles()
        {
            EnvironmentXml = new XmlManagement();
            if (EnvironmentXml.Open(PathFacilities.Instance.GetProjectEnvironmentFile()))
            {
                OperatorXml = new XmlManagement();
                string sOperatorName = GetOperatorName();
                // For example, an Operator value of Op1 gives <operators path>\Op1\Operator.xml.
                string pathOperator = Path.Combine(Path.Combine(PathFacilities.Instance.GetOperatorsPath(), sOperatorName), "Operator.xml");
                OperatorXml.Open(pathOperator);
            }
        }
    }
}
