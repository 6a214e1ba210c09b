using System.Xml.Serialization;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A set of themes of page layouts, as the library's Templates.xml lists them.
    /// </summary>
    public class Template
    {
        [XmlAttribute]
        public string Id = string.Empty;

        [XmlAttribute]
        public string Name = string.Empty;

        [XmlElement("Theme")]
        public TemplateTheme[] Themes = new TemplateTheme[0];
    }
}
