using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Toolkit;

namespace Draveza.XMLPatcher
{
    /// <summary>
    /// Runs a patch script made by XMLPatcherFileCreator: each File block opens its file, applies its
    /// ChangeNodeValue, ChangeAttribute, AddAttribute and RemoveNodes actions in order and saves it.
    /// Returns false when the script, a file or an action fails, or holds a block or action of
    /// another kind; files already saved stay patched.
    /// </summary>
    public class CoreXMLPatcher
    {
        public bool ExecuteScript(string sScript)
        {
            try
            {
                XmlDocument script = new XmlDocument();
                script.LoadXml(sScript);
                foreach (XmlElement block in script.DocumentElement.SelectNodes("*"))
                {
                    XmlManagement xml = new XmlManagement();
                    if (block.Name != "File" || !xml.Open(block.GetAttribute("path")))
                        return false;

                    foreach (XmlElement action in block.SelectNodes("*"))
                    {
                        string xpath = action.GetAttribute("xpath");
                        bool done = true;
                        switch (action.Name)
                        {
                            case "ChangeNodeValue":
                                done = xml.SetNodeValueFromXPath(xpath, action.GetAttribute("value"));
                                break;
                            case "ChangeAttribute":
                                done = xml.SetAttributeValueFromXPath(xpath, action.GetAttribute("name"), action.GetAttribute("newValue"));
                                break;
                            case "AddAttribute":
                                done = xml.SetAttributeValueFromXPath(xpath, action.GetAttribute("name"), action.GetAttribute("value"));
                                break;
                            case "RemoveNodes":
                                foreach (XmlNode node in new List<XmlNode>(xml.GetNodeListFromXPath(xpath).Cast<XmlNode>()))
                                    node.ParentNode.RemoveChild(node);
                                break;
                            default:
                                return false;
                        }
                        if (!done)
                            return false;
                    }
                    xml.Save();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
