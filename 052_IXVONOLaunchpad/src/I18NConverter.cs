using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace IXVONO.I18N
{
    /// <summary>
    /// Reads localized strings from [name].[culture].xml in the given folder (for example
    /// Res/i18n.fr-FR.xml), or from [name].xml when a culture has no file of its own. A string is
    /// the element /i18n/[section]/[key]; a missing one is returned as its key.
    /// </summary>
    public class I18NConverter
    {
        private DirectoryInfo directory;
        private string name;
        private Dictionary<string, XmlDocument> documents = new Dictionary<string, XmlDocument>();

        public I18NConverter(DirectoryInfo directory, string name)
        {
            this.directory = directory;
            this.name = name;
        }

        public string GetString(string section, string key, CultureInfo ci)
        {
            lock (documents)
            {
                XmlDocument doc;
                if (!documents.TryGetValue(ci.Name, out doc))
                {
                    string path = Path.Combine(directory.FullName, name + "." + ci.Name + ".xml");
                    if (!File.Exists(path))
                        path = Path.Combine(directory.FullName, name + ".xml");
                    doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(path);
                    documents[ci.Name] = doc;
                }
                XmlNode node = doc.SelectSingleNode("/i18n/" + section + "/" + key);
                return node == null ? key : node.InnerText;
            }
        }
    }
}
