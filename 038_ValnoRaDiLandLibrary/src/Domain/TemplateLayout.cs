/*
 * Describes an XML-serialized page layout: an id, grid counts of horizontal and vertical images,
 * flags, and background and content strings. Members marked DefaultValue are left out by
 * XmlSerializer when they hold that default, and the explicit interface members expose the counts
 * through IProductPageLayout.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ValnoRa.DiLand.Library.Domain
{
    public class TemplateLayout : IProductPageLayout
    {
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsDefault;

        [XmlAttribute]
        public string Id = string.Empty;

        [XmlAttribute]
        [DefaultValue(true)]
        public bool IsCustomizable = true;

        [XmlAttribute]
        public int HorizontalImages;

        [XmlAttribute]
        public int VerticalImages;

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsRotated;

        /// <summary>
        /// These explicit implementations let IProductPageLayout read the public fields as
        /// read-only properties.
        /// </summary>
        int IProductPageLayout.HorizontalImages { get { return HorizontalImages; } }

        int IProductPageLayout.VerticalImages { get { return VerticalImages; } }

        private string background = string.Empty;

        private string content = string.Empty;

        /// <summary>
        /// Background and Content have no XmlAttribute, so XmlSerializer writes them as child
        /// elements rather than attributes.
        /// </summary>
        public string Background
        {
            get
            {
                return this.background;
            }
            set
            {
                this.background = value;
            }
        }

        public string Content
        {
            get
            {
                return this.content;
            }
            set
            {
                this.content = value;
            }
        }

        [XmlIgnore]
        public string ServerSideCode
        {
            // Always null, and excluded from serialization.
            get { return null; }
        }

        public int NumberOfImages
        {
            get
            {
                // This is a sum, not a grid product: 3 horizontal and 2 vertical images give 5.
                return this.HorizontalImages + this.VerticalImages;
            }
        }

        public TemplateLayout()
        {
        }
    }
}
