/*
 * Drives the Bluetooth stack through native exports of btfunc.dll and keeps the advertised
 * Bluetooth name in line with the machine name. The constructor opens the common services XML
 * configuration, which later supplies the PIN code and the path of the BlueSoleil INI file, so
 * every read after construction depends on that document. Start and Stop each wrap one native
 * command between library initialization and uninitialization, so no library state is held between
 * calls. Initialize renames the device by stopping Bluetooth and writing the machine name as
 * FriendlyName into the BlueSoleil INI file through the Win32 profile API.
 */
using System.Runtime.InteropServices;

namespace SelbeDor.Model
{
    using System;
    using System.Linq;

    //----------------------------------------------------------------------------
    // Model which manage the bluetooth configuration
    //----------------------------------------------------------------------------
    public class ModelBluetooth : IModelBase, IModelBluetooth
    {
        //----------------------------------------------------------------------------
        // wrapper DLL methods
        //----------------------------------------------------------------------------
        [DllImport("btfunc.dll")]
        public static extern void BT_InitializeLibrary();
        /// <summary>
        /// Paired with BT_InitializeLibrary: Start and Stop call it right after their command, so
        /// the library is released before each method returns.
        /// </summary>
        [DllImport("btfunc.dll")]
        public static extern void BT_UninitializeLibrary();
        [DllImport("btfunc.dll")]
        public static extern bool BT_IsBlueSoleilStarted();
        [DllImport("btfunc.dll")]
        public static extern bool BT_IsBluetoothReady();
        [DllImport("btfunc.dll")]
        public static extern void BT_StartBluetooth();
        [DllImport("btfunc.dll")]
        public static extern void BT_StopBluetooth();

        //----------------------------------------------------------------------------
        // properties
        //----------------------------------------------------------------------------
        private Toolkit.XmlManagement ConfigurationXml
        {
            // Set only by the constructor; GetPinCode and GetBlueSoleilConfigFilePath read from
            // this document.
            get;
            set;
        }

        //----------------------------------------------------------------------------
        // Constructor of the bluetooth configuration model
        //----------------------------------------------------------------------------
        public ModelBluetooth()
        {
            // Open the common services configuration file
            string path = Toolbox.ProjectInformations.Instance.GetServiceConfigurationFile("DravezaCommonServices");
            // The document is opened once here and reused for every later lookup, so edits made to
            // the file after construction are not seen by this instance.
            ConfigurationXml = new Toolkit.XmlManagement();
            ConfigurationXml.Open(path);
        }

        //----------------------------------------------------------------------------
        // Start the bluetooth connection
        //----------------------------------------------------------------------------
        public void Start()
        {
            try
            {
                // Initialize, command, uninitialize must run in this order; the command is sent to
                // a library that is set up for this call only.
                BT_InitializeLibrary();
                BT_StartBluetooth();
                BT_UninitializeLibrary();
            }
            catch (Exception e)
            {
                // Exceptions from the native calls, such as a missing DLL or entry point, are
                // written to the console and swallowed, so Start returns normally and the caller
                // gets no failure signal.
                System.Console.WriteLine(e.ToString());
            }
        }

        //----------------------------------------------------------------------------
        // Stop the bluetooth connection
        //----------------------------------------------------------------------------
        public void Stop()
        {
            try
            {
                // Same sequence as Start, with the stop command in the middle.
                BT_InitializeLibrary();
                BT_StopBluetooth();
                BT_UninitializeLibrary();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }
        }

        //----------------------------------------------------------------------------
        // Initialization of model
        //----------------------------------------------------------------------------
        public bool Initialize()
        {
            try
            {
                // Any exception escaping UpdateName makes Initialize return false; Stop and the
                // native calls do not throw here, because Stop catches its own exceptions.
                UpdateName();
                return true;
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
                return false;
            }
        }

        //----------------------------------------------------------------------------
        // Ping the bluetooth service
        //----------------------------------------------------------------------------
        public bool Ping()
        {
            // Returns true without contacting anything.
            return true;
        }

        //----------------------------------------------------------------------------
        // Update the bluetooth name
        //----------------------------------------------------------------------------
        public void UpdateName()
        {
            // Bluetooth is stopped before the name is written, and UpdateName does not start it
            // again, so after Initialize Bluetooth stays off until Start is called.
            this.Stop();
            SetBluetoothName();
        }

        //----------------------------------------------------------------------------
        // Get the bluetooth pin code information from xml configuration file
        //----------------------------------------------------------------------------
        public string GetPinCode()
        {
            // The XPath //Bluetooth/Code matches a Code element under a Bluetooth element at any
            // depth of the common services configuration.
            return ConfigurationXml.GetNodeValueFromXPath("//Bluetooth/Code");
        }

        //----------------------------------------------------------------------------
        // Get the bluetooth name (the machine name)
        //----------------------------------------------------------------------------
        public string GetName()
        {
            // Same source as the name written by SetBluetoothName, so this returns the name that
            // UpdateName writes.
            return Toolbox.ProjectInformations.Instance.GetMachineName();
        }

        //----------------------------------------------------------------------------
        // Get the bluetooth hotfolder path information from Bluesoleil configuration file
        //----------------------------------------------------------------------------
        public string GetHotFolderPath()
        {
            // The INI path comes from the XML configuration on each call, so both files must be in
            // place.
            string path = GetBlueSoleilConfigFilePath();
            return LanleDor.IniWrapper.IniReadValue("CONFIG", "TargetDir", path);
        }

        /// <summary>
        /// Writes the machine name under FriendlyName in the Config section of the BlueSoleil INI
        /// file found through GetBlueSoleilConfigFilePath.
        /// </summary>
        private void SetBluetoothName()
        {
            // Setting the Bluetooth bluesoleil.ini file.
            IniWriteValue("Config", "FriendlyName", Toolbox.ProjectInformations.Instance.GetMachineName(), GetBlueSoleilConfigFilePath());
        }

        /// <summary>
        /// Binds explicitly to the wide-character export, so section, key, value and path are
        /// passed as UTF-16 strings.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        private static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFilename);

        //----------------------------------------------------------------------------
        // Write a value into The Bluetooth Ini File
        //----------------------------------------------------------------------------
        private bool IniWriteValue(string Section, string Key, string Value, string sPath)
        {
            // The native int result is widened to long; the only thing tested is whether it is
            // zero.
            long OpStation = WritePrivateProfileString(Section, Key, Value, sPath);

            // The Win32 call returns zero when the write fails and nonzero when it succeeds, which
            // maps directly onto false and true.
            if (OpStation == 0)
                return false;
            else
                return true;
        }

        //----------------------------------------------------------------------------
        // Get the BlueSoleil configuration file path from the configuration file
        //----------------------------------------------------------------------------
        private string GetBlueSoleilConfigFilePath()
        {
            // Reads the config attribute of the BlueSoleil element under Bluetooth; its value is
            // used as the INI file path for both reading and writing.
            return ConfigurationXml.GetAttributeValueFromXPath("//Bluetooth/BlueSoleil", "config");
        }
    }
}
