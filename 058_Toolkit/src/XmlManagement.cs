using System.Xml;

namespace Toolkit
{
    /// <summary>
    /// Reads and edits one XML file through XPath. Lookups on a missing node, or before a file is
    /// open, give an empty string (or an empty node list) and setters give false.
    /// </summary>
    public class XmlManagement
    {
        private XmlDocument m_document;
        private string m_sFilePath;

        private XmlDocument Document
        {
            get { return m_document ?? new XmlDocument(); }
        }

        public bool Open(string sFilePath)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(sFilePath);
                m_document = document;
                m_sFilePath = sFilePath;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Create(string sFilePath, string sRootName)
        {
            m_document = new XmlDocument();
            m_document.AppendChild(m_document.CreateXmlDeclaration("1.0", "utf-8", null));
            m_document.AppendChild(m_document.CreateElement(sRootName));
            m_sFilePath = sFilePath;
        }

        public void Save()
        {
            m_document.Save(m_sFilePath);
        }

        public void Save(XmlWriter writer)
        {
            m_document.Save(writer);
        }

        public void Close()
        {
            m_document = null;
        }

        public XmlNode AddChildNode(string sParentXPath, string sName)
        {
            return AddChildNode(Document.SelectSingleNode(sParentXPath), sName);
        }

        public XmlNode AddChildNode(XmlNode parentNode, string sName)
        {
            return parentNode.AppendChild(m_document.CreateElement(sName));
        }

        public void AddAttributeToNode(XmlNode node, string sName, string sValue)
        {
            ((XmlElement)node).SetAttribute(sName, sValue);
        }

        public void SetNodeValueFromNode(XmlNode node, string sValue)
        {
            node.InnerText = sValue;
        }

        public string GetNodeValueFromXPath(string sXPath)
        {
            XmlNode node = Document.SelectSingleNode(sXPath);
            return node == null ? string.Empty : node.InnerText;
        }

        public bool SetNodeValueFromXPath(string sXPath, string sValue)
        {
            XmlNode node = Document.SelectSingleNode(sXPath);
            if (node == null)
                return false;
            node.InnerText = sValue;
            return true;
        }

        public string GetAttributeValueFromXPath(string sXPath, string sAttributeName)
        {
            return GetAttributeValueFromNode(Document.SelectSingleNode(sXPath), sAttributeName);
        }

        public string GetAttributeValueFromXPathWithDefaultValue(string sXPath, string sAttributeName, string sDefaultValue)
        {
            XmlElement node = Document.SelectSingleNode(sXPath) as XmlElement;
            return node != null && node.HasAttribute(sAttributeName) ? node.GetAttribute(sAttributeName) : sDefaultValue;
        }

        public bool SetAttributeValueFromXPath(string sXPath, string sAttributeName, string sValue)
        {
            XmlElement node = Document.SelectSingleNode(sXPath) as XmlElement;
            if (node == null)
                return false;
            node.SetAttribute(sAttributeName, sValue);
            return true;
        }

        public string GetAttributeValueFromNode(XmlNode node, string sAttributeName)
        {
            XmlElement element = node as XmlElement;
            return element == null ? string.Empty : element.GetAttribute(sAttributeName);
        }

        public XmlNodeList GetNodeListFromXPath(string sXPath)
        {
            return Document.SelectNodes(sXPath);
        }
    }
}
