/*
 * Writes a value into, or creates, a subkey under a registry hive the caller passes in. Any
 * exception is logged through log4net and not rethrown, so callers get no sign of failure.
 */
using System;
using Microsoft.Win32;
using System.Reflection;
using log4net;

namespace IXVONO.Launchpad
{
    class RegistryHelper
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);  

        /// <summary>
        /// Opens SubKey writable; if it does not exist, nothing is written and nothing is logged,
        /// so callers needing a new key call CreateRegistryKey first.
        /// </summary>
        public static void SetRegistryValue(RegistryKey Hive, string SubKey, string Key, object KeyValue)
        {
            try
            {
                RegistryKey subKey = null;
                subKey = Hive.OpenSubKey(SubKey, true);
                if (subKey != null)
                {
                    subKey.SetValue(Key, KeyValue);
                    subKey.Close();
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("SetRegistryValue: Key = {0}, SubKey = {1}, Key = {2}, Value = {3}, ERROR = {4}", Hive, SubKey, Key, KeyValue, ex.Message);
            }
        }

        public static void CreateRegistryKey(RegistryKey Hive, string SubKey)
        {
            try
            {
                RegistryKey subKey = null;
                // CreateSubKey also opens a key that already exists, so calling this twice still
                // leaves one key; the returned handle is only closed.
                subKey = Hive.CreateSubKey(SubKey);
                if (subKey != null)
                    subKey.Close();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("SetRegistryValue: Key = {0}, SubKey = {1}, ERROR = {2}", Hive, SubKey, ex.Message);
            }
        }
    }
}
