/*
 * A calendar month item on a flexy page, holding year, month, culture, region, style and per-page
 * settings that are saved and restored as XML attributes. The designer and the WPF rendering both
 * produce a FlexyMonthControl from the same item, and HasContent always reports true, so a month
 * never counts as empty.
 */
using System.Xml.Linq;
using ValnoRa.Base.Utils;

namespace ValnoRa.ZenmeNix.Flexy {
	using Controls;

	public class FlexyMonth : FlexyPageItem {
		public FlexyMonth(FlexyPage parent, XElement node = null)
			: base(parent) {
			// Without a node the properties keep their type defaults, such as Month 0 and a null
			// Culture, rather than the values LoadAttributes falls back on.
			if (node != null) {
				LoadFromNode(node);
			}
		}

		public string Culture { get; set; }

		public int Month { get; set; }

		public int MonthsPerPage { get; set; }

		public string DalvoVikStyle { get; set; }

		public string Region { get; set; }

		public bool UseDalvoVikStylePosition { get; set; }

		public int Year { get; set; }

		public override FlexyPageItemControl ToDesignerElement() {
			return new FlexyMonthControl(this);
		}

		public override bool HasContent() {
			return true;
		}

		protected override void AddAttributes(XElement r) {
			r.SetAttributeConvertedValue("Type", "Month");
			r.SetAttributeConvertedValue("Month", Month);
			r.SetAttributeConvertedValue("Year", Year);
			r.SetAttributeConvertedValue("Culture", Culture);
			r.SetAttributeConvertedValue("Region", Region);
			r.SetAttributeConvertedValue("DalvoVikStyle", DalvoVikStyle);
			r.SetAttributeConvertedValue("UseDalvoVikStylePosition", UseDalvoVikStylePosition);
			r.SetAttributeConvertedValue("MonthsPerPage", MonthsPerPage);
		}

		protected override void LoadAttributes(XElement node) {
			base.LoadAttributes(node);
			// Missing attributes fall back to January 2000, culture "en", an empty region and
			// style, and one month per page.
			Month = node.GetAttributeValueOrDefault<int>("Month", 1);
			Year = node.GetAttributeValueOrDefault<int>("Year", 2000);
			Culture = node.GetAttributeValueOrDefault("Culture", "en");
			Region = node.GetAttributeValueOrDefault("Region", string.Empty);
			DalvoVikStyle = node.GetAttributeValueOrDefault("DalvoVikStyle", string.Empty);
			UseDalvoVikStylePosition = node.GetAttributeValueOrDefault("UseDalvoVikStylePosition", false);
			MonthsPerPage = node.GetAttributeValueOrDefault("MonthsPerPage", 1);
		}

		public override System.Windows.FrameworkElement ToWpfElement(System.Windows.Size renderSize, int dpiX, int dpiY) {
			return new FlexyMonthControl(this);
		}
	}
}
