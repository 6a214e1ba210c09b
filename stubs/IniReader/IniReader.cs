// Stand-in for Org.Mentalis.Files.IniReader (the outside library is not to be had): reads and writes
// an INI file with the members the callers use. Like the Windows profile API it wraps, every call goes
// to the file, sections and keys ignore case, ';' starts a comment and a null value removes the key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Org.Mentalis.Files
{
    public class IniReader
    {
        public IniReader(string file)
        {
            Filename = file;
        }

        public string Filename { get; private set; }

        public string ReadString(string section, string key)
        {
            return ReadString(section, key, string.Empty);
        }

        public string ReadString(string section, string key, string defVal)
        {
            var lines = Load();
            int i = FindKey(lines, FindSection(lines, section), key);
            if (i < 0)
                return defVal;
            string value = lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
            if (value.Length > 1 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                value = value.Substring(1, value.Length - 2);
            return value;
        }

        public int ReadInteger(string section, string key)
        {
            return ReadInteger(section, key, 0);
        }

        public int ReadInteger(string section, string key, int defVal)
        {
            return (int)ReadLong(section, key, defVal);
        }

        public long ReadLong(string section, string key, long defVal)
        {
            long value;
            return long.TryParse(ReadString(section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defVal;
        }

        public bool ReadBoolean(string section, string key, bool defVal)
        {
            bool value;
            if (bool.TryParse(ReadString(section, key, null), out value))
                return value;
            return ReadLong(section, key, defVal ? 1 : 0) != 0;
        }

        /// <summary>
        /// Writes value as text (a bool as 1 or 0), adding the section and key when missing.
        /// </summary>
        public void Write(string section, string key, object value)
        {
            if (value is bool)
                value = (bool)value ? 1 : 0;
            var lines = Load();
            int start = FindSection(lines, section);
            int i = FindKey(lines, start, key);
            string line = key + "=" + Convert.ToString(value);
            if (i >= 0 && value == null)
                lines.RemoveAt(i);
            else if (i >= 0)
                lines[i] = line;
            else if (value == null)
                return;
            else if (start < 0)
                lines.AddRange(new[] { "[" + section + "]", line });
            else
                lines.Insert(EndOfSection(lines, start, true), line);
            Save(lines);
        }

        public void DeleteSection(string section)
        {
            var lines = Load();
            int start = FindSection(lines, section);
            if (start < 0)
                return;
            lines.RemoveRange(start, EndOfSection(lines, start, false) - start);
            Save(lines);
        }

        public string[] GetSectionNames()
        {
            return Load().Select(SectionName).Where(x => x != null).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        private List<string> Load()
        {
            return File.Exists(Filename) ? File.ReadAllLines(Filename, Encoding.Default).ToList() : new List<string>();
        }

        private void Save(List<string> lines)
        {
            File.WriteAllLines(Filename, lines, Encoding.Default);
        }

        private static string SectionName(string line)
        {
            line = line.Trim();
            int end = line.IndexOf(']');
            return line.StartsWith("[") && end > 0 ? line.Substring(1, end - 1).Trim() : null;
        }

        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(x => string.Equals(SectionName(x), section, StringComparison.OrdinalIgnoreCase));
        }

        private static int FindKey(List<string> lines, int start, string key)
        {
            int end = start < 0 ? 0 : EndOfSection(lines, start, false);
            for (int i = start + 1; i < end; i++)
            {
                int eq = lines[i].IndexOf('=');
                if (eq > 0 && !lines[i].TrimStart().StartsWith(";") && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The index of the next section's header (or the end); with skipBlank, of the line after the
        /// section's last non-blank line.
        /// </summary>
        private static int EndOfSection(List<string> lines, int start, bool skipBlank)
        {
            int end = start + 1;
            while (end < lines.Count && SectionName(lines[end]) == null)
                end++;
            while (skipBlank && end > start + 1 && lines[end - 1].Trim().Length == 0)
                end--;
            return end;
        }
    }
}
