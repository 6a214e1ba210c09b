/*
 * Holds application settings in a process-wide string-keyed dictionary, filled from the child
 * elements of /settings in Res/AppSettings.xml under the application's base folder. Instance
 * creates the single object on first use, and its constructor loads the file at once. Reload
 * empties the dictionary and reads the file again. Typed getters turn the stored text into
 * strings, booleans, integers, files or folders, and each returns a fallback when the key is
 * absent. The constants hold the key names the code looks up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace IXVONO.Launchpad
{
    public class Settings:Dictionary<string,object>
    {
        /// <summary>
        /// Serializes the getters. GetBool, GetFileInfo and GetDirectoryInfo call GetString while
        /// already holding it, which works because Monitor locks are reentrant.
        /// </summary>
        private object lockObj = new object();

        private FileInfo file = null;
        private const string FILENAME = @"./Res/AppSettings.xml";
        private static object syncRoot = new object();
        /// <summary>
        /// Marked volatile so the unlocked first check in Instance never sees a half-built object.
        /// </summary>
        private static volatile Settings instance = null;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    // The second null check inside the lock stops two threads that both saw null
                    // from each building their own Settings.
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new Settings();
                    }
                }
                return Settings.instance;
            }
        }
        private Settings()
        {
            Load();
        }

        /// <summary>
        /// Masks any setting whose name contains "Password" in any case before it is logged. For
        /// example, both "AdministratorPassword" and "AdminPasswordRequired" log as "****".
        /// </summary>
        private static string LoggableValue(string name, string value)
        {
            if (name != null && name.IndexOf("Password", StringComparison.OrdinalIgnoreCase) >= 0)
                return "****";
            return value;
        }

        private void Load()
        {
            log.Info("Loading Settings from file");

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            try
            {
                // The path is built from the application's folder (under Mono the main module is
                // the runtime), not from the current working directory.
                file = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILENAME));

                xmlDocument.Load(file.FullName);
            }
            catch (Exception ex)
            {
                // If loading fails, the error is logged and the dictionary stays empty, so every
                // getter returns its fallback.
                log.Error(ex.Message);
                return;
            }

            XPathNavigator navigator = xmlDocument.CreateNavigator();
            // Each direct child of the settings root becomes one entry, keyed by element name and
            // holding the element's text content as a string.
            XPathNodeIterator nodesIterator = navigator.Select("/settings/*");

            double count = 0;
            double max = nodesIterator.Count;

            while (nodesIterator.MoveNext())
            {
                count++;
                string name = nodesIterator.Current.Name;
                string value = nodesIterator.Current.Value;

                log.Info("Adding [" + name + "," + LoggableValue(name, value) + "] to Settings");

                // A repeated element name makes Add throw ArgumentException, which is not caught
                // here. Entries added earlier remain. When this happens during construction,
                // Instance throws and instance stays null, so the next access tries again.
                Add(name, value);
            }
        }

        public void Reload()
        {
            // Clearing before the file is read means a failed reload leaves no settings at all,
            // rather than the previous ones.
            this.Clear();
            log.Info("Reload Settings from file");

            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            try
            {
                file = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FILENAME));

                xmlDocument.Load(file.FullName);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return;
            }

            XPathNavigator navigator = xmlDocument.CreateNavigator();
            XPathNodeIterator nodesIterator = navigator.Select("/settings/*");

            double count = 0;
            double max = nodesIterator.Count;

            while (nodesIterator.MoveNext())
            {
                count++;
                string name = nodesIterator.Current.Name;
                string value = nodesIterator.Current.Value;

                log.Info("Adding [" + name + "," + LoggableValue(name, value) + "] to Settings");

                Add(name, value);
            }
        }

        public string GetString(string key)
        {
            lock (lockObj)
            {
                // Values loaded from the file are strings, so ToString returns the text as stored.
                if (this.ContainsKey(key))
                    return this[key].ToString();
                return null;
            }
        }

        public string GetString(string key, string dValue)
        {
            lock (lockObj)
            {
                if (this.ContainsKey(key))
                    return this[key].ToString();
                return dValue;
            }
        }

        public bool GetBool(String key)
        {
            lock (lockObj)
            {
                // Only "true" or "false", in any case, are recognised. Text such as "1" or "yes",
                // and a missing key, all give false.
                string val = GetString(key);
                if (val == null) return false;
                if (val.Equals("False",StringComparison.InvariantCultureIgnoreCase)) return false;
                if (val.Equals("True", StringComparison.InvariantCultureIgnoreCase)) return true;
                return false;
            }
        }
        public int GetInt(string key)
        {
            lock (lockObj)
            {
                if (this.ContainsKey(key))
                    return Convert.ToInt32(this[key]);
                return -1;
            }
        }
        public int GetInt(string key, int dValue)
        {
            lock (lockObj)
            {
                if (this.ContainsKey(key))
                    return Convert.ToInt32(this[key]);
                return dValue;
            }
        }
        public FileInfo GetFileInfo(string key)
        {
            lock (lockObj)
            {
                // A relative path in the value resolves against the current working directory.
                if (this.ContainsKey(key))
                    return new FileInfo(GetString(key));
                return null;
            }
        }

        public DirectoryInfo GetDirectoryInfo(string key)
        {
            lock (lockObj)
            {
                if (ContainsKey(key))
                {
                    // Adds a trailing backslash unless the value already ends with a slash of
                    // either kind. For example, "C:\Temp" becomes "C:\Temp\", and "logs/" stays as
                    // it is.
                    if (GetString(key).EndsWith(@"\") || GetString(key).EndsWith("/"))
                        return new DirectoryInfo(GetString(key));
                    else
                        return new DirectoryInfo(GetString(key) + @"\");
                }
                return null;
            }
        }

        public const string PleaseWaitTimeOut = "PleaseWaitTimeOut";

        public const string InitialButtonTimeout = "InitialButtonTimeout";

        public const string LoginTimeout = "LoginTimeout";

        public const string SessionTimeout = "SessionTimeout";

        public const string AdminPasswordRequired = "AdminPasswordRequired";

        public const string DailyRebootTimeHour = "DailyRebootTimeHour";

        public const string DailyRebootTimeMinutes = "DailyRebootTimeMinutes";

        public const string EnableDailyReboot = "EnableDailyReboot";

        public const string EnableUSBWriteBlock = "EnableUSBWriteBlock";

        public const string DisableTaskMgr = "DisableTaskMgr";

        public const string Block_CTRL_ESC = "Block_CTRL_ESC";
        public const string Block_ALT_ESC = "Block_ALT_ESC";
        public const string Block_ALT_TAB = "Block_ALT_TAB";
        public const string Block_SHIFT_F10 = "Block_SHIFT_F10";
        public const string Block_WINDOWS_E = "Block_WINDOWS_E";
        public const string Block_ALT_F4 = "Block_ALT_F4";
        public const string Block_CTRL_L = "Block_CTRL_L";
        public const string Block_WINDOWS = "Block_WINDOWS";
        public const string Block_ALT = "Block_ALT";
        /// <summary>
        /// Dictionary lookups are case-sensitive, so the XML element must be named exactly
        /// "Block_Space". The same holds for "Block_Return" below.
        /// </summary>
        public const string Block_SPACE = "Block_Space";
        public const string Block_RETURN = "Block_Return";
        public const string Block_F1 = "Block_F1";
        public const string LaunchExplorer = "LaunchExplorer";
        public const string AdministratorPassword = "AdministratorPassword";
        public const string CloseAfterLaunch = "CloseAfterLaunch";
    }
}
