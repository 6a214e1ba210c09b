/*
 * Holds the code, icon, type and six localized names shared by products, options and categories,
 * all serialized as XML attributes. It also lists the icon file names to look for, in priority
 * order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    public class SLItem
    {
        [XmlAttribute]
        public string Code;
        [XmlAttribute]
        public string Icon;
        [XmlAttribute]
        public string NameDe;
        [XmlAttribute]
        public string NameEn;
        [XmlAttribute]
        public string NameFr;
        [XmlAttribute]
        public string NameIt;
        [XmlAttribute]
        public string NameNl;
        [XmlAttribute]
        public string NameTr;
        [XmlAttribute]
        public string Type;

        public IEnumerable<string> GetCandiateIconFiles()
        {
            string[] fileNames = { this.Icon, this.Code };
            string[] extensions = { ".png", ".jpg" };
            foreach (var fileName in fileNames)
            {
                if (string.IsNullOrEmpty(fileName)) continue;
                foreach (var extension in extensions)
                {
                    yield return Path.ChangeExtension(fileName, extension);
                }
            }
            // With Icon "my icon.png" and Code "X1" the order is my icon.png, my icon.jpg, X1.png,
            // X1.jpg, colordrack_my icon.png.png, colordrack_my icon.png_stock.png,
            // 156x200_digital_print_my_icon_stock.png. With no Icon, only the two Code names are
            // yielded.
            if (string.IsNullOrEmpty(this.Icon)) yield break;
            yield return "colordrack_" + this.Icon + ".png";
            // Refers stock icon
            yield return "colordrack_" + this.Icon + "_stock.png";
            // Refers stock icon used with digipostcard in the old version
            yield return "156x200_digital_print_" + this.Icon.Replace(".png", "").Replace(" ", "_") + "_stock.png";
        }
    }
}
