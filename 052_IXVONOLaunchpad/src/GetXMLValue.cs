/*
 * Reads the text of one XPath-selected node from an XML file into a stored string that returnValue
 * exposes. Call getValue first. If the file is missing, the stored value is left unchanged. Any
 * load or query failure sets it to an empty string, and so does a query that matches nothing.
 */
using System;
using System.Xml;
using System.IO;

namespace IXVONO.Launchpad
{
    class GetXMLValue
    {
        public void getValue(string configFile, string query)
        {
            try
            {
                if (!File.Exists(configFile))
                {
                    //Not Found
                }
                else
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, loading the file fetches no external DTDs or entities.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(configFile);
                    XmlNode xmlNode = xmlDoc.SelectSingleNode(query);
                    // When the query matches nothing, xmlNode is null and this line throws, so the
                    // catch below stores "".
                    Value = xmlNode.InnerText;
                }
            }
            catch (Exception)
            {
                Value = "";

            }

        }

        private string Value;

        public string returnValue
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }

    }
}
