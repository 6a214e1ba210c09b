namespace KioskConfigurator.Plugin
{
    using LanleDor;
    using Toolkit;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Collections.Generic;
    
    
    /// <summary>
    /// Class helping the creation of a configuration file named XMLPatcher which will be executed at the launch of DravezaManager.
    /// </summary>
    public class XMLPatcherFileCreator
    {
        /// <summary>
        /// Holds the document being built; stays null until Start runs, so every Add method and
        /// GetIndentedXmlString need Start called first.
        /// </summary>
        private XmlManagement m_xml;
        
        /// <summary>
        /// The group that Add methods append to; it stays null until StartFileModification or
        /// StartFileSystemActions picks one, and each of those calls switches all later actions to
        /// a new group.
        /// </summary>
        private XmlNode m_currentNode;
        
        /// <summary>
        /// Create the xml file.
        /// </summary>
        /// <param name="outputXmlFile">Full file name + path of the xml file to create.</param>
        public void Start(string outputXmlFile)
        {
            // A new document is created on each call, so calling Start again drops any actions not
            // yet saved.
            m_xml = new Toolkit.XmlManagement();
            // The root element name must stay "XMLPatcher", because StartFileModification and
            // StartFileSystemActions add their groups under the "/XMLPatcher" path.
            m_xml.Create(outputXmlFile, "XMLPatcher");
        }
        
        /// <summary>
        /// End the xml creation (should be called before disposing this object to be sure that the xml file is saved).
        /// </summary>
        /// <param name="save">Indicates if xml file should be saved or not before dispose of this object.</param>
        /// <returns>Indented content of the xml.</returns>
        public string End(bool save = true)
        {
            // If Start was never called, nothing is saved and an empty string is returned.
            if ((m_xml != null))
            {
                if (save)
                {
                    m_xml.Save();
                }
                // The indented text is built from the document in memory, so it is returned even
                // when save is false.
                return this.GetIndentedXmlString();
            }
            else
            {
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Get the indented version of the xml.
        /// </summary>
        /// <returns>Indented xml as string.</returns>
        public string GetIndentedXmlString()
        {
            System.IO.StringWriter sw = new System.IO.StringWriter(new System.Text.StringBuilder());
            // The writer is not closed or flushed here; the result is read straight from the
            // underlying StringWriter.
            XmlTextWriter xtw = new XmlTextWriter(sw);
            xtw.Formatting = System.Xml.Formatting.Indented;
            m_xml.Save(xtw);
            return sw.ToString();
        }
        
        /// <summary>
        /// Start to add a new file to modify.
        /// </summary>
        /// <param name="filePath">File to modify</param>
        public void StartFileModification(string filePath)
        {
            // Each call adds a new File element, so two calls with the same path give two separate
            // groups, not one merged group.
            m_currentNode = m_xml.AddChildNode("/XMLPatcher", "File");
            m_xml.AddAttributeToNode((m_currentNode), "path", filePath);
        }
        
        /// <summary>
        /// Start a file system modification.
        /// </summary>
        public void StartFileSystemActions()
        {
            // Takes no path: the actions added after this call are Action elements that carry
            // their own file or folder paths.
            m_currentNode = m_xml.AddChildNode("/XMLPatcher", "FileSystem");
        }
        
        /// <summary>
        /// Add an action to remove all xml nodes corresponding to the xpath given.
        /// </summary>
        /// <param name="xpath">Xpath of the nodes to remove.</param>
        public void AddRemoveNodesAction(string xpath)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "RemoveNodes");
            m_xml.AddAttributeToNode(actionNode, "xpath", xpath);
        }
        
        /// <summary>
        /// Add an action to add a node (with its value) in the xml file from the xpath given.
        /// </summary>
        /// <param name="parentXPath">XPath of the parent node to insert the new one under it.</param>
        /// <param name="nodeName">Name of the node to add.</param>
        /// <param name="nodeValue">Value of the node (can be null or empty if it has no value).</param>
        /// <param name="attributes">List of attribute : Key = attribute name, value = Value of the attribute.</param>
        public void AddAddAction(string parentXPath, string nodeName, string nodeValue= "", System.Collections.Generic.Dictionary<string, string> attributes = null, bool single = false)
        {
            // The action name, parent path and "single" flag are always written; "single" is
            // stored as the text "True" or "False".
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "AddNode");
            m_xml.AddAttributeToNode(actionNode, "parentXPath", parentXPath);
            m_xml.AddAttributeToNode(actionNode, "name", nodeName);
            m_xml.AddAttributeToNode(actionNode, "single", single.ToString());
            // A node gets either a Value child or an Attributes list, never both: when attributes
            // are given, nodeValue is ignored.
            if ((attributes == null))
            {
                XmlNode valueNode = m_xml.AddChildNode(actionNode, "Value");
                m_xml.SetNodeValueFromNode(valueNode, nodeValue);
            }
            else
            {
                XmlNode attributesNode = m_xml.AddChildNode(actionNode, "Attributes");
                // Attributes are written in the dictionary's enumeration order; an empty
                // dictionary still writes an empty Attributes element and no Value.
                System.Collections.Generic.Dictionary<string, string>.Enumerator en = attributes.GetEnumerator();
                while (en.MoveNext())
                {
                    XmlNode attributeNode = m_xml.AddChildNode(attributesNode, "Attribute");
                    m_xml.AddAttributeToNode(attributeNode, "name", en.Current.Key);
                    m_xml.AddAttributeToNode(attributeNode, "value", en.Current.Value);
                }
            }
        }
        
        /// <summary>
        /// Add an action to change the value of an attribute.
        /// </summary>
        /// <param name="xpath">Xpath of the node to access.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="newValue">New value of the attribute.</param>
        public void AddChangeAttributeAction(string xpath, string attributeName, string newValue)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "ChangeAttribute");
            m_xml.AddAttributeToNode(actionNode, "xpath", xpath);
            m_xml.AddAttributeToNode(actionNode, "name", attributeName);
            m_xml.AddAttributeToNode(actionNode, "newValue", newValue);
        }
        
        /// <summary>
        /// Add an action to remove an attribute.
        /// </summary>
        /// <param name="xpath">Xpath of the node to access.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        public void AddRemoveAttributeAction(string xpath, string attributeName)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "RemoveAttribute");
            m_xml.AddAttributeToNode(actionNode, "xpath", xpath);
            m_xml.AddAttributeToNode(actionNode, "name", attributeName);
        }
        
        /// <summary>
        /// Add an action to change the value of a node.
        /// </summary>
        /// <param name="xpath">Xpath of the node to access.</param>
        /// <param name="newValue">New value of the node</param>
        public void AddChangeNodeValueAction(string xpath, string newValue)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "ChangeNodeValue");
            m_xml.AddAttributeToNode(actionNode, "xpath", xpath);
            m_xml.AddAttributeToNode(actionNode, "value", newValue);
        }
        
        /// <summary>
        /// Add an action to add an attribute to a node.
        /// </summary>
        /// <param name="xpath">Xpath of the node.</param>
        /// <param name="attributeName">Name of the new attribute.</param>
        /// <param name="value">Value of the new attribute.</param>
        public void AddAddAttributeAction(string xpath, string attributeName, string value)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "AddAttribute");
            m_xml.AddAttributeToNode(actionNode, "xpath", xpath);
            m_xml.AddAttributeToNode(actionNode, "name", attributeName);
            m_xml.AddAttributeToNode(actionNode, "value", value);
        }
        
        /// <summary>
        /// Add an action to get the attribute value if it exists.
        /// </summary>
        /// <param name="xpath">Xpath of the node.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <param name="outputVariableName">Variable name given to the value of the attribute if it exists.</param>
        public void AddGetAttributeValueAction(string xpath, string attributeName, string outputVariableName)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "GetAttributeValue");
            m_xml.AddAttributeToNode(actionNode, "xpath", xpath);
            m_xml.AddAttributeToNode(actionNode, "name", attributeName);
            // The output variable name goes into the "outputIdVariable" attribute, so a later step
            // can refer to the value by that name.
            m_xml.AddAttributeToNode(actionNode, "outputIdVariable", outputVariableName);
        }
        
        /// <summary>
        /// Add an action to get the node value if it exists.
        /// </summary>
        /// <param name="xpath">Xpath of the node.</param>
        /// <param name="outputVariableName">Variable name given to the value of the node if it exists.</param>
        public void AddGetNodeValueAction(string xpath, string outputVariableName)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "GetNodeValue");
            m_xml.AddAttributeToNode(actionNode, "xpath", xpath);
            m_xml.AddAttributeToNode(actionNode, "outputIdVariable", outputVariableName);
        }
        
        /// <summary>
        /// Writes a section, key and value entry into the current group; it has no path of its own
        /// and relies on the group chosen before it.
        /// </summary>
        public void AddIniWrite(string section, string key, string value)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "IniWrite");
            m_xml.AddAttributeToNode(actionNode, "section", section);
            m_xml.AddAttributeToNode(actionNode, "key", key);
            m_xml.AddAttributeToNode(actionNode, "value", value);
        }
        
        /// <summary>
        /// Add an action to copy a file.
        /// </summary>
        /// <param name="from">File to copy.</param>
        /// <param name="to">Directory where to place the file.</param>
        public void AddCopyFile(string from, string to)
        {
            // File-system actions all share the element name "Action" and differ only by their
            // "id" value, so the id strings must match what the patch reader expects.
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "Action");
            m_xml.AddAttributeToNode(actionNode, "id", "CopyFile");
            m_xml.AddAttributeToNode(actionNode, "from", from);
            m_xml.AddAttributeToNode(actionNode, "to", to);
        }
        
        /// <summary>
        /// Add an action to delete a file.
        /// </summary>
        /// <param name="file">File to delete.</param>
        public void AddDeleteFile(string file)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "Action");
            m_xml.AddAttributeToNode(actionNode, "id", "DeleteFile");
            m_xml.AddAttributeToNode(actionNode, "file", file);
        }
        
        /// <summary>
        /// Add an action to copy a folder and content to a folder.
        /// </summary>
        /// <param name="from">Source folder.</param>
        /// <param name="to">Target folder.</param>
        public void AddCopyFolder(string from, string to)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "Action");
            m_xml.AddAttributeToNode(actionNode, "id", "CopyFolder");
            m_xml.AddAttributeToNode(actionNode, "from", from);
            m_xml.AddAttributeToNode(actionNode, "to", to);
        }
        
        /// <summary>
        /// Add an action to delete a folder and its content.
        /// </summary>
        /// <param name="folder">Path of the folder to delete.</param>
        public void AddDeleteFolder(string folder)
        {
            XmlNode actionNode = m_xml.AddChildNode(m_currentNode, "Action");
            m_xml.AddAttributeToNode(actionNode, "id", "DeleteFolder");
            m_xml.AddAttributeToNode(actionNode, "folder", folder);
        }
    }
}
