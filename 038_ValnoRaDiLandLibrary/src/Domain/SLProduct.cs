/*
 * A printable product built from one row group of a lab sheet: page geometry, image count, preview
 * assets, quantity price tiers and options. Options and Prices serialize as repeated Option and
 * Price child elements, and every other field as an attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ValnoRa.DiLand.Library.Domain
{
    public class SLProduct : SLItem
    {
        [XmlAttribute]
        public string BarcodeAreaRect;
        [XmlAttribute]
        public string BindingAreaRect;
        [XmlAttribute]
        public double CanvasBorder;
        [XmlAttribute]
        public string Category;
        [XmlAttribute]
        public int Dpi;
        [XmlAttribute]
        public string EnvelopeGroup;
        [XmlAttribute]
        public string Format;
        [XmlAttribute]
        public string Frames;
        [XmlAttribute]
        public double Height;
        [XmlAttribute]
        public string Id;
        [XmlAttribute]
        public string IDPhotoCardGraphics;
        [XmlAttribute]
        public string ImagePositionOpacityMask;
        [XmlAttribute]
        public int Images;
        [XmlAttribute]
        public string ImagesSizes;
        [XmlAttribute]
        public string Lab;
        [XmlAttribute]
        public double MaxWidth;
        [XmlAttribute]
        public double MinWidth;
        [XmlAttribute]
        public SLProductOrientation Orientation;
        [XmlArrayItem("Option")]
        public List<SLProductOption> Options = new List<SLProductOption>();
        [XmlAttribute]
        public string PreviewImage;
        [XmlAttribute]
        public string PreviewOverlay;
        [XmlArrayItem("Price")]
        public List<SLProductPrice> Prices = new List<SLProductPrice>();
        [XmlAttribute]
        public double SafeMargin;
        [XmlAttribute]
        public double SpineSize;
        [XmlAttribute]
        public double SpineTextSize;
        [XmlAttribute]
        public decimal VatRate;

        /// <summary>
        /// Yields PreviewImage, ImagePositionOpacityMask and PreviewOverlay in that order even when
        /// they are null. Then it yields each comma-separated Frames entry, trimmed: Frames "a.png,
        /// b.png" adds a.png and b.png. Frames that StringUtils.HasContent rejects add nothing.
        /// </summary>
        public IEnumerable<string> GetRequiredFullFiles()
        {
            yield return this.PreviewImage;

            yield return this.ImagePositionOpacityMask;

            yield return this.PreviewOverlay;

            if (!ValnoRa.Base.StringUtils.HasContent(this.Frames)) yield break;

            foreach (var frame in
                this.Frames.Split(',').Select(x => x.Trim()))
            {
                yield return frame;
            }
        }
    }
}
