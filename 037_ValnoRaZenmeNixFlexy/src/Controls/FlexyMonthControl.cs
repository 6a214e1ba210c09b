/*
 * Shows one month of a FlexyMonth page item as a read-only calendar that cannot be edited and has
 * no context menu. When the template is applied, it picks the first day of the week from the
 * culture and region. It then places either a Hebrew calendar or a rendered PageMonthCalendar
 * inside the PART_Container border. ToFlexyPageItem goes the other way and builds a new FlexyMonth
 * from the stored settings and the control's opacity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Globalization;
using ValnoRa.ZenmeNix.Flexy.Calendars;
using ValnoRa.Base;
using System.Windows.Media;
using ValnoRa.Base.SL.Compatibility;

namespace ValnoRa.ZenmeNix.Flexy.Controls {
	public class FlexyMonthControl : FlexyPageItemControl {
		private readonly FlexyMonth fMonth;
		private Border container;

		public FlexyMonthControl(FlexyMonth fMonth)
			: base(fMonth) {
			DefaultStyleKey = typeof(FlexyMonthControl);
			this.fMonth = fMonth;
		}

		public override bool CanEdit() {
			return false;
		}

		public override bool CanOpenContextMenu() {
			return false;
		}

		protected override FlexyPageItemAdornerControl GetAdornerControlInternal(FlexyEditPageMode editPageMode) {
			return new FlexyGenericAdornerControl(editPageMode, this);
		}

		public override bool HasContent() {
			return true;
		}

		public override void OnApplyTemplate() {
			var backColor = fMonth.Culture;
			var weekFirstDay = new CultureInfo(backColor);
			var lstCultures =
				from x in CultureUtils.GetAllCultures()
				where x.Name.Length > 0
				select x;
			// Monday is used when no culture matches the region.
			DayOfWeek day = DayOfWeek.Monday;
            foreach (CultureInfo cai in lstCultures)
            {
				// An exact match such as culture "de" with region "at" becoming "de-AT" wins at
				// once. Otherwise each name ending in "-AT", in any case, overwrites day, so the
				// last one found is used.
				if (cai.Name.Equals(fMonth.Culture.ToLower() + "-" + fMonth.Region.ToUpper()))
                {
					day = cai.DateTimeFormat.FirstDayOfWeek;
					break;
				} else if (cai.Name.EndsWith("-" + fMonth.Region, StringComparison.OrdinalIgnoreCase)) {
					day = cai.DateTimeFormat.FirstDayOfWeek;
                }
			}
			base.OnApplyTemplate();
			container = GetTemplateChild("PART_Container") as Border;
			PageMonthCalendar view;
			// Only a single-month Hebrew page gets HebrewCal, and only when the border is empty.
			// Otherwise it falls through to the regular calendar.
			if (fMonth.Culture.Equals("he") && fMonth.MonthsPerPage == 1) {
				var hebrewCal = new HebrewCal {
					Month = fMonth.Month,
					Year = fMonth.Year
				};
				if (container.Child == null) { container.Child = hebrewCal; return; }
            }
            view = new PageMonthCalendar {
				Month = fMonth.Month,
				Year = fMonth.Year,
				Region = fMonth.Region,
				Culture = fMonth.Culture,
				Orientation = CalendarOrientation.Default,
				FirstDayOfWeek = day,
				Width = Width,
				Height = Height
			};
			view.LoadDefault();
			// A styled month inside a canvas gets a transparent background.
			// UseDalvoVikStylePosition hosts the view in a plain Canvas, so it is not scaled.
			if (fMonth.DalvoVikStyle.HasContent()) {
				var parentCanvas = WindowsUtils.FindAncestor<Canvas>(this);
				if (parentCanvas != null) {
					Math.Max(parentCanvas.Width, parentCanvas.Height);
					view.Background = Brushes.Transparent;
				}
				if (fMonth.UseDalvoVikStylePosition) {
					var canvas = new Canvas();
					canvas.Children.Add(view);
					container.Child = canvas;
                }
            }
			// Without a child from the steps above, a Viewbox scales the calendar uniformly to fit
			// the border.
			if (container.Child == null) {
				container.Child = new Viewbox
                {
					Stretch = Stretch.Uniform,
					Child = view
				};
			}
			view.Render();
			this.Background = new SolidColorBrush(Colors.White) { Opacity = 0.5 };
		}

		public override FlexyPageItem ToFlexyPageItem(FlexyPage parent) {
			// Opacity comes from this control, not from fMonth.
			var result = new FlexyMonth(parent, null) {
				Month = fMonth.Month,
				Year = fMonth.Year,
				Region = fMonth.Region,
				Culture = fMonth.Culture,
				DalvoVikStyle = fMonth.DalvoVikStyle,
				UseDalvoVikStylePosition = fMonth.UseDalvoVikStylePosition,
				MonthsPerPage = fMonth.MonthsPerPage,
				Opacity = Opacity
			};
			return result;
		}
	}
}
