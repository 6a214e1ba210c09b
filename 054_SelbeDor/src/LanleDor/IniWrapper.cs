using System;
using System.IO;

namespace LanleDor
{
    /// <summary>
    /// Reads values from an ini file. Section and key names ignore case, as the Windows profile
    /// functions do; a missing file, section or key gives an empty string.
    /// </summary>
    public static class IniWrapper
    {
        public static string IniReadValue(string section, string key, string path)
        {
            if (!File.Exists(path))
                return string.Empty;

            bool inSection = false;
            foreach (string fileLine in File.ReadAllLines(path))
            {
                string line = fileLine.Trim();
                if (line.StartsWith("["))
                    inSection = string.Equals(line.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase);
                else if (inSection && line.Contains("=") && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return string.Empty;
        }
    }
}
