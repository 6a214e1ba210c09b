/*
 * A category that nests its child categories as repeated Category elements and carries its own ID.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ValnoRa.DiLand.Library.Domain
{
    public class SLProductCategory : SLItem
    {
        [XmlElement("Category")]
        public List<SLProductCategory> Children = new List<SLProductCategory>();
        [XmlAttribute]
        public string Id;
    }
}
