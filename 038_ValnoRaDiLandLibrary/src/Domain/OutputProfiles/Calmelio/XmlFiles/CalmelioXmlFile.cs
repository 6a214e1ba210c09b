/*
 * Builds an XML tree through a cursor. BeginElement adds a child at the current element and moves
 * into it, EndElement moves back to the parent, and the Add methods attach elements, attributes or
 * params at the cursor. Subclasses call these from their constructors in document order. Save then
 * writes the tree in the chosen encoding, first moving every element into the default namespace if
 * one was given. Shared client_info and customer_info blocks and a dot-separated number formatter
 * are also provided.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio.XmlFiles
{
    internal class CalmelioXmlFile
    {
        #region Fields
        private readonly XNamespace defaultNamespace;
        private readonly Encoding encoding;
        private readonly XElement root;
        private XElement currentElement;
        #endregion

        #region Constructors
        public CalmelioXmlFile(XName rootName, Encoding encoding, XNamespace defaultNamespace = null)
        {
            this.root = new XElement(rootName);
            this.encoding = encoding;
            this.currentElement = this.root;
            this.defaultNamespace = defaultNamespace;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The attribute attaches to the element at the cursor, so it belongs right after
        /// BeginElement, or on the root before any child is begun.
        /// </summary>
        public void AddAttributeValue(string name, object value)
        {
            this.currentElement.Add(new XAttribute(name, value));
        }
        public void AddClientInfoElement()
        {
            this.BeginElement("client_info");
            this.AddElementValue("name", "DiLand");
            this.AddElementValue("version", this.GetClientVersion());
            this.AddElementValue("date", this.GetClientDate());
            this.EndElement();
        }
        public void AddCustomerInfoElement(CalmelioOutputProfile outputProfile)
        {
            this.BeginElement("customer_info");
            this.AddElementValue("name", outputProfile.ShopName);
            this.AddElementValue("number", outputProfile.Number);
            this.AddElementValue("zone", outputProfile.Zone);
            this.AddElementValue("group", outputProfile.Group);
            this.AddElementValue("email", outputProfile.Email);
            this.EndElement();
        }
        public void AddElementValue(string name, object value)
        {
            this.currentElement.Add(new XElement(name, value));
        }
        /// <summary>
        /// Adds a param element whose name attribute holds the name and whose content is the value.
        /// </summary>
        public void AddParamValue(string name, object value)
        {
            this.AddRawContent(new XElement("param", new XAttribute("name", name), value));
        }
        public void AddRawContent(object content)
        {
            this.currentElement.Add(content);
        }
        /// <summary>
        /// Moves the cursor into the new element; each call needs a matching EndElement.
        /// </summary>
        public void BeginElement(string name)
        {
            XElement element = new XElement(name);
            this.currentElement.Add(element);
            this.currentElement = element;
        }
        public void EndElement()
        {
            // One EndElement too many leaves the cursor null, and the next Add throws
            // NullReferenceException.
            this.currentElement = this.currentElement.Parent;
        }
        public void Save(string fileName)
        {
            XDocument doc = new XDocument(this.root);

            // Only element names are moved into the namespace, and only at save time; attributes
            // keep no namespace.
            if (this.defaultNamespace != null)
            {
                foreach (XElement element in this.root.DescendantsAndSelf())
                {
                    element.Name = this.defaultNamespace.GetName(element.Name.LocalName);
                }
            }

            // An existing file is overwritten, and the writer's encoding also sets the encoding
            // named in the XML declaration.
            using (StreamWriter writer = new StreamWriter(fileName, false, this.encoding))
            {
                doc.Save(writer);
            }
        }
        protected string GetClientVersion()
        {
            Version versione = Assembly.GetExecutingAssembly().GetName().Version;
            // Joins the executing assembly's major, minor and build numbers with dots; the
            // revision is dropped.
            return versione.Major + "." + versione.Minor + "." + versione.Build;
        }
        public string GetFormattedCurrency(decimal value, int noOfDecimalDigits)
        {
            NumberFormatInfo formatValuta = new NumberFormatInfo()
            {
                NumberDecimalDigits = noOfDecimalDigits,
                NumberDecimalSeparator = "."
            };

            // The N format with a new NumberFormatInfo groups thousands with commas, so 1234.5
            // with 3 digits gives 1,234.500.
            return value.ToString("N", formatValuta);
        }
        private string GetClientDate()
        {
            // The date element always receives this constant, whatever the order or build date.
            return "06/10/2006";
        }
        #endregion
    }
}
