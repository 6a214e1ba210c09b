/*
 * Result of reading the workbook: the root categories, the products of every lab sheet, and the
 * category icon names collected while reading.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ValnoRa.DiLand.Library.Domain
{
    public class SLProductContainer
    {
        [XmlArrayItem("Category")]
        public List<SLProductCategory> Categories = new List<SLProductCategory>();
        public List<string> IconsOfCategories = new List<string>();
        [XmlArrayItem("Product")]
        public List<SLProduct> Products = new List<SLProduct>();
    }

}
