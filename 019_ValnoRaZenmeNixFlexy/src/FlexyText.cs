/*
 * A text item on a flexy page, holding a string with its font family, weight, style and foreground
 * brush, saved to and restored from XML attributes. The designer control doubles as the WPF
 * rendering.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Utils;

namespace ValnoRa.ZenmeNix.Flexy {
	using Controls;

	public class FlexyText : FlexyPageItem {
		public FlexyText(FlexyPage parent, XElement node = null)
			: base(parent) {
			// These defaults apply to an item built without a node.
			FontFamily = FontHelper.GetDefaultFont();
			FontWeight = FontWeights.Normal;
			FontStyle = FontStyles.Normal;
			Foreground = Brushes.Black;

			if (node != null) {
				LoadFromNode(node);
			}
		}

		public FontFamily FontFamily { get; set; }

		public FontStyle FontStyle { get; set; }

		public FontWeight FontWeight { get; set; }

		public Brush Foreground { get; set; }

		public string Value { get; set; }

		public override FlexyPageItemControl ToDesignerElement() {
			return new FlexyTextControl(this);
		}

		protected override void AddAttributes(XElement r) {
			r.SetAttributeConvertedValue("Type", "Text");
			// Only the first entry of FamilyNames is saved, and nothing is written when FontFamily
			// is null; loading then falls back to Arial.
			if (FontFamily != null) {
				r.SetAttributeConvertedValue("FontFamily", FontFamily.FamilyNames.First().Value);
			}
			r.SetAttributeConvertedValue("FontWeight", FontWeight);
			r.SetAttributeConvertedValue("FontStyle", FontStyle);
			r.SetAttributeConvertedValue("Foreground", Foreground);
			r.SetAttributeConvertedValue("Value", Value);
		}

		protected override void LoadAttributes(XElement node) {
			base.LoadAttributes(node);
			FontFamily = FontHelper.GetFontFamily(node.GetAttributeValueOrDefault("FontFamily", "Arial"));
			FontWeight = node.GetAttributeValueOrDefault("FontWeight", FontWeights.Normal);
			FontStyle = node.GetAttributeValueOrDefault("FontStyle", FontStyles.Normal);
			// The cast makes the default's type Brush, matching the property, rather than
			// SolidColorBrush.
			Foreground = node.GetAttributeValueOrDefault("Foreground", (Brush) Brushes.Black);
			Value = node.GetAttributeValueOrDefault("Value", string.Empty);
		}

		public override FrameworkElement ToWpfElement(Size renderSize, int dpiX, int dpiY) {
			return ToDesignerElement();
		}
	}
}
