using System.Globalization;
using System.Xml.XPath;

namespace IXVONO.Launchpad
{
    /// <summary>
    /// One lang entry of the languages file: its culture (iso_name), whether it is the default
    /// (default) and whether it is offered (langincluded). The default entry starts as the selected one.
    /// </summary>
    public class SupportedLang
    {
        /// <summary>
        /// Designer placeholder: en-US, default, selected and enabled.
        /// </summary>
        internal SupportedLang(SupportedLangs parent)
        {
            CultureInfo = new CultureInfo("en-US");
            Default = true;
            Selected = true;
            Enabled = true;
        }

        internal SupportedLang(SupportedLangs parent, XPathNavigator node)
        {
            CultureInfo = new CultureInfo(node.SelectSingleNode("iso_name").Value);
            Default = node.SelectSingleNode("default").Value == "True";
            Enabled = node.SelectSingleNode("langincluded").Value == "True";
            Selected = Default;
        }

        public CultureInfo CultureInfo { get; private set; }

        public bool Default { get; private set; }

        public bool Enabled { get; private set; }

        public bool Selected { get; set; }
    }
}
