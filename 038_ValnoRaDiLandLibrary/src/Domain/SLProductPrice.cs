/*
 * One price tier pairing a starting quantity with a price.
 */
using System.Xml.Serialization;

namespace ValnoRa.DiLand.Library.Domain
{
    public class SLProductPrice
    {
        [XmlAttribute]
        public int FromQuantity;
        [XmlAttribute]
        public decimal Price;
    }
}
