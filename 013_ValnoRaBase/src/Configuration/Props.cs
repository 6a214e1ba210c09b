/*
 * Keeps settings in an in-memory XML tree: a PP root holding G group elements and P property
 * elements, each named by an N attribute, with the value text in V. Constructors load that tree
 * from bytes, a file, a stream or text, and fall back to a bare root when the bytes are empty or
 * no file loads. Reads find elements by name ignoring case and convert the V text to the requested
 * type; writes store invariant text. SetProperty fills a cache of typed values, GetProperty checks
 * it first, and both deletes empty it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;

using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Configuration
{
    public class Props
    {
        private const string DefaultGroup = "Default";

        private readonly XDocument document;

        /// <summary>
        /// Holds the objects last passed to SetProperty, so a read with the same runtime type
        /// returns that object without reparsing V.
        /// </summary>
        private readonly Dictionary<string, object> cache = new Dictionary<string, object>();

        public Props()
        {
            document = CreateEmptyDocument();
        }

        public Props(byte[] bytes)
        {
            // Null or zero-length input gives an empty PP root instead of a parse error.
            if (bytes != null && bytes.Length > 0)
            {
                using (MemoryStream m = new MemoryStream(bytes))
                using (XmlReader reader = XmlReader.Create(m, CreateReaderSettings()))
                {
                    document = XDocument.Load(reader);
                }
            }
            else
            {
                document = CreateEmptyDocument();
            }
        }

        public Props(string path)
        {
            List<string> paths = new List<string>();
            paths.Add(path);
            // The backup is queued only when the main file exists, so it is read only after
            // loading that file has thrown; a missing main file never reaches the backup.
            if (File.Exists(path)) paths.Add(path + ".bak");
            foreach (string p in paths)
            {
                try
                {
                    if (File.Exists(p))
                    {
                        using (XmlReader reader = XmlReader.Create(p, CreateReaderSettings()))
                        {
                            document = XDocument.Load(reader);
                        }
                        // Stops at the first file that loads; a failure is logged and the loop
                        // tries the next candidate.
                        break;
                    }
                }
                catch (Exception exception)
                {
                    LogManager.GenericLogger.Error(exception);
                }
            }
            // Reached when no candidate loaded, leaving a bare root so later reads and writes
            // still have a document.
            if (document == null)
            {
                document = CreateEmptyDocument();
            }
        }

        public Props(Stream stream)
        {
            // Unlike the byte and file constructors, there is no empty-input fallback here, so a
            // parse error propagates to the caller.
            using (XmlReader reader = XmlReader.Create(stream, CreateReaderSettings()))
            {
                document = XDocument.Load(reader);
            }
        }

        private Props(XDocument document)
        {
            this.document = document;
        }

        public static Props Parse(string text)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(text), CreateReaderSettings()))
            {
                return new Props(XDocument.Load(reader));
            }
        }

        public bool ContainsProperty(string property)
        {
            return ContainsProperty(DefaultGroup, property);
        }

        public bool ContainsProperty(string group, string property)
        {
            // Group and property names match ignoring case, so "port" and "Port" name the same
            // entry.
            return GetPropertyElement(group, property) != null;
        }

        public void DeleteGroup(string group)
        {
            XElement element = GetGroupElement(group);
            if (element != null) element.Remove();
            // Clears every cached value, including other groups', so a removed property cannot
            // still be served from the cache.
            cache.Clear();
        }

        public void DeleteProperty(string group, string property)
        {
            XElement element = GetPropertyElement(group, property);
            if (element != null) element.Remove();
            cache.Clear();
        }

        public void DeleteProperty(string property)
        {
            DeleteProperty(DefaultGroup, property);
        }

        public IDictionary<string, string> GetProperties()
        {
            return GetProperties(DefaultGroup);
        }

        public IDictionary<string, string> GetProperties(string group)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            XElement groupElement = GetGroupElement(group);
            if (groupElement != null)
            {
                // Each value is read as a string with an empty default; a name present twice
                // yields one key holding the first match's value.
                foreach (string property in GetPropertyNames(group))
                {
                    dictionary[property] = this.GetProperty<string>(group, property, string.Empty);
                }
            }
            return dictionary;
        }

        public object GetProperty(Type type, string property, object defaultValue)
        {
            return GetProperty(type, DefaultGroup, property, defaultValue);
        }

        public object GetProperty(Type type, string group, string property, object defaultValue)
        {
            // Caching
            object value;
            // Only SetProperty fills the cache, so values that came from loaded XML are converted
            // again on every call.
            if (cache.TryGetValue(GetCacheKey(type, group, property), out value)) return value;

            XElement element = GetPropertyElement(group, property);
            if (element != null)
            {
                // The three parse attempts below each swallow their exception; the first success
                // is returned, and if all fail control falls through to defaultValue.
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                string text = element.Attribute("V").Value;
                // Provo ad utilizzare la stringa senza effettuare nessuna determinazione specifica
                try { return converter.ConvertFromInvariantString(text); } catch { }
                // In caso di errore provo a determinarla in base alla cultura del sistema
                try { return converter.ConvertFromString(text); } catch { }
                // Provo con la cultura italiana
                try { return converter.ConvertFromString(null, new CultureInfo("it-IT"), text); } catch { }
            }
            return defaultValue;
        }

        public T GetProperty<T>(string property, T defaultValue)
        {
            return this.GetProperty<T>(DefaultGroup, property, defaultValue);
        }

        public T GetProperty<T>(string group, string property, T defaultValue)
        {
            // The cast assumes the converter produced a T; a returned defaultValue is already a T.
            return (T)GetProperty(typeof(T), group, property, defaultValue);
        }

        public ICollection<string> GetPropertyNames()
        {
            return GetPropertyNames(DefaultGroup);
        }

        public ICollection<string> GetPropertyNames(string group)
        {
            List<string> list = new List<string>();
            XElement groupElement = GetGroupElement(group);
            if (groupElement != null)
            {
                // Descendants() walks every element under the group, not only P children, reading
                // each one's N attribute.
                foreach (XElement propertyElement in groupElement.Descendants())
                {
                    list.Add(propertyElement.Attribute("N").Value);
                }
            }
            return list;
        }

        public void Save(string file)
        {
            FileInfoEx fileInfo = new FileInfoEx(file);
            // The document is written to a temporary file and only then moved onto the target
            // path, so the target is not touched until the whole document is written.
            FileInfoEx tempFile = fileInfo.GetTemporary(true);
            
            this.document.Save(tempFile.FullName);

            tempFile.MoveTo(fileInfo.FullName, true);
        }

        public void SetProperty(string property, object value)
        {
            SetProperty(DefaultGroup, property, value);
        }

        public void SetProperty(string group, string property, object value)
        {
            // A null value removes the property instead of storing anything.
            if (value != null)
            {
                XElement propertyElement = GetPropertyElement(group, property);
                if (propertyElement == null)
                {
                    XElement groupElement = GetGroupElement(group);
                    if (groupElement == null)
                    {
                        // A missing group is created on demand, so no separate group step is
                        // needed before setting a property.
                        groupElement = new XElement("G", new XAttribute("N", group));
                        document.Root.Add(groupElement);
                    }
                    propertyElement = new XElement("P", new XAttribute("N", property));
                    groupElement.Add(propertyElement);
                }
                // The converter is taken from the value's runtime type and writes invariant text,
                // the form GetProperty's first parse attempt reads back.
                TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());
                propertyElement.SetAttributeValue("V", converter.ConvertToInvariantString(value));

                // Caching
                cache[GetCacheKey(value.GetType(), group, property)] = value;
            }
            else
            {
                DeleteProperty(group, property);
            }
        }

        public byte[] ToBytes()
        {
            byte[] ret = null;
            using (MemoryStream m = new MemoryStream())
            {
                document.Save(m);
                // Save leaves the stream at its end, so it is rewound before its Length bytes are
                // copied out.
                m.Position = 0;
                ret = new byte[m.Length];
                m.Read(ret, 0, ret.Length);
            }
            
            return ret;
        }

        public override string ToString()
        {
            return document.ToString(SaveOptions.DisableFormatting);
        }

        #region Private methods

        private static XmlReaderSettings CreateReaderSettings()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // A document containing a DTD makes loading throw, and with no resolver no external
            // resource is fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            settings.IgnoreWhitespace = true;
            return settings;
        }

        private XDocument CreateEmptyDocument()
        {
            return new XDocument(new XElement("PP"));
        }

        /// <summary>
        /// Concatenates the type's full name, group and property: SetProperty("Port", 8080) caches
        /// under "-System.Int32DefaultPort", which GetProperty&lt;int&gt; hits while
        /// GetProperty&lt;long&gt; misses and parses V. Unlike element lookup, the key is
        /// case-sensitive.
        /// </summary>
        private string GetCacheKey(Type type, string group, string property)
        {
            return "-" + type + group + property;
        }

        private XElement GetGroupElement(string group)
        {
            foreach (XElement groupElement in document.Descendants("G"))
            {
                // The first group whose N matches ignoring case wins; later duplicates are never
                // reached.
                if (groupElement.Attribute("N").Value.Equals(group, StringComparison.OrdinalIgnoreCase))
                {
                    return groupElement;
                }
            }
            return null;
        }

        private XElement GetPropertyElement(string group, string property)
        {
            XElement groupElement = GetGroupElement(group);
            if (groupElement != null)
            {
                // Searches P elements anywhere below the group and returns the first name match
                // ignoring case, or null.
                foreach (XElement propertyElement in groupElement.Descendants("P"))
                {
                    if (propertyElement.Attribute("N").Value.Equals(property, StringComparison.OrdinalIgnoreCase))
                    {
                        return propertyElement;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
