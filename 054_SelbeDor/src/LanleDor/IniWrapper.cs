using Org.Mentalis.Files;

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
            return new IniReader(path).ReadString(section, key);
        }
    }
}
