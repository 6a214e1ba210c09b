/*
 * Keeps a background's text and border colors as strings through GetPropertyValue and
 * SetPropertyValue, and turns them into WPF or GDI+ brushes. An empty color gives the caller's
 * default instead. After construction the text color defaults to white and the border color copies
 * it. Subclasses supply the graphic and may override Prepare, while HasToPrepare and the session's
 * settings record that preparation is pending.
 */
using System.Windows;
using System.Windows.Media;

using DevExpress.Xpo;
using ValnoRa.Base;
using RotateTransform = System.Windows.Media.RotateTransform;
using SkewTransform = System.Windows.Media.SkewTransform;

namespace ValnoRa.DiLand.Library.Domain {
	public abstract class ProductBackground : PresentationItem {
		public ProductBackground(Session session) : base(session) { }

		[DomainField("S_Config_ProductBackground_BorderColor", DomainFieldType.Color), Exportable]
		public string BorderColor {
			get { return GetPropertyValue<string>("BorderColor"); }
			set { SetPropertyValue<string>("BorderColor", value); }
		}
		public bool HasToPrepare {
			get { return GetPropertyValue<bool>("HasToPrepare"); }
			set { SetPropertyValue<bool>("HasToPrepare", value); }
		}
		[DomainField("S_Config_ProductBackground_TextColor", DomainFieldType.Color), Exportable]
		public string TextColor {
			get { return GetPropertyValue<string>("TextColor"); }
			set { SetPropertyValue<string>("TextColor", value); }
		}
		protected override bool IsNameRequired { get { return false; } }

		public override void AfterConstruction() {
			base.AfterConstruction();
			// New objects start flagged for preparation, and InitializeColors runs after base
			// construction so it fills in only colors that are still empty.
			HasToPrepare = true;
			InitializeColors();
		}
		public Brush GetBorderBrush(Brush defaultValue) {
			return GetBrush(BorderColor, defaultValue);
		}
		public System.Drawing.Brush GetBorderGdiBrush() {
			// The GDI+ getters fall back to black, while the WPF getters take the fallback from
			// the caller.
			return GetGdiBrush(BorderColor, System.Drawing.Brushes.Black);
		}
		public Brush GetBrush(string color, Brush defaultValue) {
			// A null or empty color returns defaultValue as given, so a null default yields null.
			if (string.IsNullOrEmpty(color)) return defaultValue;
			return new SolidColorBrush(WindowsUtils.ConvertStringToColor(color));
		}
		public System.Drawing.Brush GetGdiBrush(string color, System.Drawing.Brush defaultColor) {
			if (string.IsNullOrEmpty(color)) return defaultColor;
			var tmp = WindowsUtils.ConvertStringToColor(color);
			// GDI+ uses its own color type, so the four channels are copied across one by one,
			// keeping alpha.
			var gdiColor = System.Drawing.Color.FromArgb(tmp.A, tmp.R, tmp.G, tmp.B);
			return new System.Drawing.SolidBrush(gdiColor);
		}
		public Brush GetTextBrush(Brush defaultValue) {
			return GetBrush(TextColor, defaultValue);
		}
		public System.Drawing.Brush GetTextGdiBrush() {
			return GetGdiBrush(TextColor, System.Drawing.Brushes.Black);
		}
		public void InitializeColors() {
			// Text is defaulted first, so when both colors are empty the border copies white
			// instead of staying empty.
			if (string.IsNullOrEmpty(TextColor)) {
				TextColor = WindowsUtils.ConvertColorToString(System.Windows.Media.Colors.White);
			}
			if (string.IsNullOrEmpty(BorderColor)) {
				BorderColor = TextColor;
			}
		}
		public abstract FrameworkElement GetGraphic();
		public virtual void Prepare() { }

		/// <summary>
		/// The background as an item of a Flexy page: its graphic as markup over the whole page.
		/// </summary>
		public ValnoRa.ZenmeNix.Flexy.FlexyPageItem ToFlexyPageItem(ValnoRa.ZenmeNix.Flexy.FlexyPage page) {
			return new ValnoRa.ZenmeNix.Flexy.FlexyXaml(page) { Xaml = GetGraphic().ConvertObjectToString(), Width = page.Width, Height = page.Height };
		}

		protected void MarkToPrepare() {
			HasToPrepare = true;
			// Raises the flag both on this object and on the settings found through this object's
			// session.
			Settings.GetSettings(Session).HasToPrepareBackgrounds = true;
		}
	}
}
