/*
 * Builds an XML patch script in memory through the Toolkit XmlManagement wrapper and hands it back
 * as indented text. Start creates the document with an XMLPatcher root. StartFileModification or
 * StartFileSystemActions then opens a File or FileSystem group under that root and makes it
 * current. Each Add method appends one action element, carrying its arguments as attributes, to
 * the current group. End optionally saves to the path given to Start and returns the XML text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Toolkit;
using System.IO;

namespace KioskConfigurator.Plugin
{
    public class XMLPatcherFileCreator
    {
        /// <summary>
        /// Stays null until Start, so every method other than Start and End dereferences it and
        /// needs Start to have run first.
        /// </summary>
        XmlManagement m_xml = null;

        /// <summary>
        /// The group that Add methods append to; each Start...Modification/Actions call replaces
        /// it, so earlier groups receive no further actions.
        /// </summary>
        XmlNode m_currentNode = null;

        public void Start(string outputXmlFile)
        {
            m_xml = new XmlManagement();

            m_xml.Create(outputXmlFile, "XMLPatcher");
        }

        /// <summary>
        /// Returns an empty string when Start was never called; save=false skips writing the file
        /// but still returns the XML text.
        /// </summary>
        public string End(bool save = true)
        {
            if (m_xml != null)
            {
                if (save)
                    m_xml.Save();

                return GetIndentedXmlString();
            }

            return string.Empty;
        }

        public string GetIndentedXmlString()
        {
            StringBuilder sb = new StringBuilder();

            StringWriter sw = new StringWriter(sb);
            XmlTextWriter textWriter = new XmlTextWriter(sw);

            // Indented formatting places each element on its own line with nesting indentation.
            textWriter.Formatting = Formatting.Indented;

            // Serializes the whole document into the StringWriter, whose buffer is then returned
            // as the string.
            m_xml.Save(textWriter);

            return sw.ToString();
        }

        public void StartFileModification(string filePath)
        {
            // Each call adds a new File element, even for a path already used, so patching one
            // file twice yields two separate groups.
            m_currentNode = m_xml.AddChildNode("/XMLPatcher", "File");
            m_xml.AddAttributeToNode(m_currentNode, "path", filePath);
        }

        public void StartFileSystemActions()
        {
            m_currentNode = m_xml.AddChildNode("/XMLPatcher", "FileSystem");
        }

        public void AddRemoveNodesAction(string xpath)
        {
            XmlNode removeNode = m_xml.AddChildNode(m_currentNode, "RemoveNodes");
            m_xml.AddAttributeToNode(removeNode, "xpath", xpath);
        }

        /// <summary>
        /// The single flag is written with bool.ToString, so it appears as "True" or "False".
        /// </summary>
        public void AddAddAction(string parentXPath, string nodeName, string nodeValue = "", Dictionary<string, string> attributes = null, bool single = false)
        {
            XmlNode AddNode = m_xml.AddChildNode(m_currentNode, "AddNode");
            m_xml.AddAttributeToNode(AddNode, "parentXPath", parentXPath);
            m_xml.AddAttributeToNode(AddNode, "name", nodeName);
            m_xml.AddAttributeToNode(AddNode, "single", single.ToString());

            // Value and Attributes are exclusive. With no dictionary, a Value child holds
            // nodeValue, which is empty by default. With a dictionary, nodeValue is ignored; for
            // example {"id":"5"} becomes Attributes/Attribute name="id" value="5". An empty
            // dictionary yields an empty Attributes element and no Value.
            if (attributes == null)
            {
                XmlNode node = m_xml.AddChildNode(AddNode, "Value");
                m_xml.SetNodeValueFromNode(node, nodeValue);
            }
            else
            {
                XmlNode attrNodes = m_xml.AddChildNode(AddNode, "Attributes");
                foreach (KeyValuePair<string, string> attribute in attributes)
                {
                    XmlNode attrNode = m_xml.AddChildNode(attrNodes, "Attribute");

                    m_xml.AddAttributeToNode(attrNode, "name", attribute.Key);
                    m_xml.AddAttributeToNode(attrNode, "value", attribute.Value);
                }
            }

        }

        public void AddChangeAttributeAction(string xpath, string attributeName, string newValue)
        {
            XmlNode changeAttrNode = m_xml.AddChildNode(m_currentNode, "ChangeAttribute");
            m_xml.AddAttributeToNode(changeAttrNode, "xpath", xpath);
            m_xml.AddAttributeToNode(changeAttrNode, "name", attributeName);
            m_xml.AddAttributeToNode(changeAttrNode, "newValue", newValue);
        }

        public void AddRemoveAttributeAction(string xpath, string attributeName)
        {
            XmlNode removeAttrNode = m_xml.AddChildNode(m_currentNode, "RemoveAttribute");
            m_xml.AddAttributeToNode(removeAttrNode, "xpath", xpath);
            m_xml.AddAttributeToNode(removeAttrNode, "name", attributeName);
        }

        public void AddChangeNodeValueAction(string xpath, string newValue)
        {
            XmlNode changeNodeValueNode = m_xml.AddChildNode(m_currentNode, "ChangeNodeValue");
            m_xml.AddAttributeToNode(changeNodeValueNode, "xpath", xpath);
            m_xml.AddAttributeToNode(changeNodeValueNode, "value", newValue);
        }

        public void AddAddAttributeAction(string xpath, string attributeName, string value)
        {
            XmlNode addAttrNode = m_xml.AddChildNode(m_currentNode, "AddAttribute");
            m_xml.AddAttributeToNode(addAttrNode, "xpath", xpath);
            m_xml.AddAttributeToNode(addAttrNode, "name", attributeName);
            m_xml.AddAttributeToNode(addAttrNode, "value", value);
        }

        /// <summary>
        /// The variable name is stored as outputIdVariable next to the xpath and attribute being
        /// read.
        /// </summary>
        public void AddGetAttributeValueAction(string xpath, string attributeName, string outputVariableName)
        {
            XmlNode getAttrNode = m_xml.AddChildNode(m_currentNode, "GetAttributeValue");
            m_xml.AddAttributeToNode(getAttrNode, "xpath", xpath);
            m_xml.AddAttributeToNode(getAttrNode, "name", attributeName);
            m_xml.AddAttributeToNode(getAttrNode, "outputIdVariable", outputVariableName);
        }

        public void AddGetNodeValueAction(string xpath, string outputVariableName)
        {
            XmlNode getNodeValue = m_xml.AddChildNode(m_currentNode, "GetNodeValue");
            m_xml.AddAttributeToNode(getNodeValue, "xpath", xpath);
            m_xml.AddAttributeToNode(getNodeValue, "outputIdVariable", outputVariableName);
        }

        /// <summary>
        /// Takes a section and key instead of an xpath; nothing here checks which kind of group is
        /// current.
        /// </summary>
        public void AddIniWrite(string section, string key, string value)
        {
            XmlNode getNodeValue = m_xml.AddChildNode(m_currentNode, "IniWrite");
            m_xml.AddAttributeToNode(getNodeValue, "section", section);
            m_xml.AddAttributeToNode(getNodeValue, "key", key);
            m_xml.AddAttributeToNode(getNodeValue, "value", value);
        }

        /// <summary>
        /// All file-system actions share one generic Action element, told apart by its id
        /// attribute. Its operands are from/to, file or folder, depending on the id.
        /// </summary>
        public void AddCopyFile(string from, string to)
        {
            XmlNode copyNode = m_xml.AddChildNode(m_currentNode, "Action");
            m_xml.AddAttributeToNode(copyNode, "id", "CopyFile");
            m_xml.AddAttributeToNode(copyNode, "from", from);
            m_xml.AddAttributeToNode(copyNode, "to", to);
        }

        public void AddDeleteFile(string file)
        {
            XmlNode deleteNode = m_xml.AddChildNode(m_currentNode, "Action");
            m_xml.AddAttributeToNode(deleteNode, "id", "DeleteFile");
            m_xml.AddAttributeToNode(deleteNode, "file", file);
        }

        public void AddCopyFolder(string from, string to)
        {
            XmlNode copyNode = m_xml.AddChildNode(m_currentNode, "Action");
            m_xml.AddAttributeToNode(copyNode, "id", "CopyFolder");
            m_xml.AddAttributeToNode(copyNode, "from", from);
            m_xml.AddAttributeToNode(copyNode, "to", to);
        }

        public void AddDeleteFolder(string folder)
        {
            XmlNode deleteNode = m_xml.AddChildNode(m_currentNode, "Action");
            m_xml.AddAttributeToNode(deleteNode, "id", "DeleteFolder");
            m_xml.AddAttributeToNode(deleteNode, "folder", folder);
        }


    }
}
