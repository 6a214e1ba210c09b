using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ValnoRa.Base.Services.UsedDirectory
{
    /// <summary>
    /// Keeps the directory of each identifier in an XML file: &lt;UsedDirectories&gt; with one
    /// &lt;Directory Id="..." Value="..." /&gt; per identifier.
    /// </summary>
    public class FileBasedUsedDirectoryService : IUsedDirectoryService
    {
        private readonly string file;

        public FileBasedUsedDirectoryService(string file)
        {
            this.file = file;
        }

        /// <summary>
        /// Null for an identifier never set.
        /// </summary>
        public string GetUsedDirectory(string usedDirectoryId)
        {
            lock (this)
            {
                var entry = Load().Elements("Directory").FirstOrDefault(x => (string)x.Attribute("Id") == usedDirectoryId);
                return entry != null ? (string)entry.Attribute("Value") : null;
            }
        }

        public void SetUsedDirectory(string usedDirectoryId, string value)
        {
            lock (this)
            {
                var root = Load();
                root.Elements("Directory").Where(x => (string)x.Attribute("Id") == usedDirectoryId).Remove();
                root.Add(new XElement("Directory", new XAttribute("Id", usedDirectoryId), new XAttribute("Value", value ?? string.Empty)));
                root.Save(file);
            }
        }

        private XElement Load()
        {
            return File.Exists(file) ? XElement.Load(file) : new XElement("UsedDirectories");
        }
    }
}
