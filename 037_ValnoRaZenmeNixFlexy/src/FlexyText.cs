/*
 * A text page item with a font family, weight, style, foreground brush and a string Value, all
 * read from and written to XML node attributes. It is shown through a FlexyTextControl built from
 * the item itself, and the same control serves both the designer and WPF output.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy.Controls;
using Brush = System.Windows.Media.Brush;

namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyText : FlexyPageItem
    {
        #region Consts
        /// <summary>
        /// Shared by the constructor and LoadAttributes, so both fall back to the same Arial font.
        /// </summary>
        readonly FontFamily DefaultFontFamily = new FontFamily("Arial");
        #endregion

        #region c'tor
        public FlexyText(FlexyPage parent = null, XElement node = null) : base(parent)
        {
            // Defaults are set before the optional node is loaded, so a text built without a node
            // still has Arial, normal weight and style, and a black foreground. Value stays null
            // in that case, whereas loading a node without the attribute gives an empty string.
            FontFamily = DefaultFontFamily;
            FontWeight = FontWeights.Normal;
            FontStyle = FontStyles.Normal;
            Foreground = Brushes.Black;
            if (node != null) LoadFromNode(node);
        }
        #endregion

        public FontFamily FontFamily { get; set; }

        public FontStyle FontStyle { get; set; }

        public FontWeight FontWeight { get; set; }

        public Brush Foreground { get; set; }

        public string Value { get; set; }

        public TextAlignment TextAlignment { get; set; }

        /// <summary>
        /// FontFamily was chosen for this text rather than left to the layout (038).
        /// </summary>
        public bool UseCustomFontFamily { get; set; }

        public override FlexyPageItemControl ToDesignerElement()
        { 
            return new FlexyTextControl(this);
        }

        public override FrameworkElement ToWpfElement(Size renderSize, int dpiX, int dpiY)
        {
            // renderSize and the dpi values are not used; the designer control is returned as is.
            return ToDesignerElement();
        }

#region From/To Xml Node
        protected override void AddAttributes(XElement r)
        {
            r.SetAttributeConvertedValue("Type", "Text");
            r.SetAttributeConvertedValue("FontFamily", FontFamily);
            r.SetAttributeConvertedValue("FontWeight", FontWeight);
            r.SetAttributeConvertedValue("FontStyle", FontStyle);
            r.SetAttributeConvertedValue("Foreground", Foreground);
            r.SetAttributeConvertedValue("Value", Value);
        }

        protected override void LoadAttributes(XElement node)
        {
            base.LoadAttributes(node);
            FontFamily = node.GetAttributeFontFamilyOrDefault("FontFamily", DefaultFontFamily);
            FontWeight = node.GetAttributeFontWeightOrDefault("FontWeight", FontWeights.Normal);
            FontStyle = node.GetAttributeFontStyleOrDefault("FontStyle", FontStyles.Normal);
            Foreground = node.GetAttributeBrushOrDefault("Foreground", Brushes.Black);
            Value = node.GetAttributeValueOrDefault("Value", string.Empty);
        }
#endregion
    }
}
