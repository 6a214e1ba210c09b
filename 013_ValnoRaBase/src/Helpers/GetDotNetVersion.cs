using System;
using Microsoft.Win32;

namespace ValnoRa.Base.Helpers
{
    public static class GetDotNetVersion
    {
        // "Release" values of the first build of each .NET Framework 4.5+ version.
        private static readonly int[] releases = { 378389, 378675, 379893, 393295, 394254, 394802, 460798, 461308, 461808, 528040 };
        private static readonly string[] versions = { "4.5", "4.5.1", "4.5.2", "4.6", "4.6.1", "4.6.2", "4.7", "4.7.1", "4.7.2", "4.8" };

        /// <summary>
        /// True when the installed .NET Framework (read from the registry) is at least the given version.
        /// </summary>
        public static bool IsDotNetVersionInstalled(Version version)
        {
            int release;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                object value = key == null ? null : key.GetValue("Release");
                if (!(value is int))
                    return false;
                release = (int)value;
            }
            for (int i = versions.Length - 1; i >= 0; i--)
            {
                if (release >= releases[i])
                    return new Version(versions[i]) >= version;
            }
            return false;
        }
    }
}
