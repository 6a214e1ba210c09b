/*
 * A page item that draws one calendar month. When its template is applied, it works out the first
 * day of the week from the month's culture and region. A Hebrew single-month page gets a HebrewCal
 * instead. Any other page gets a PageMonthCalendar that may be restyled by a
 * DalvoVikCalendarEngine and is then placed either in a plain Canvas or in a uniformly scaling
 * Viewbox. ToFlexyPageItem copies the month settings back into a new FlexyMonth.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.ZenmeNix.Flexy.Calendars;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyMonthControl : FlexyPageItemControl
    {
        private readonly FlexyMonth fMonth;
        private Border container;

        static FlexyMonthControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyMonthControl), new FrameworkPropertyMetadata(typeof(FlexyMonthControl)));
        }

        public FlexyMonthControl(FlexyMonth fMonth)
            : base(fMonth)
        {
            this.fMonth = fMonth;
        }

        public override bool CanEdit()
        {
            return false;
        }

        public override bool CanOpenContextMenu()
        {
            return false;
        }

        protected override FlexyPageItemAdornerControl GetAdornerControlInternal(FlexyEditPageMode editPageMode)
        {
            return new FlexyGenericAdornerControl(editPageMode);
        }

        public override bool HasContent()
        {
            return true;
        }

        public override void OnApplyTemplate()
        {
            // Find FirstDayOfWeek
            var culture = new CultureInfo(fMonth.Culture);
            // Cultures with an empty name, such as the invariant culture, are excluded.
            var cultures = from x in CultureInfo.GetCultures(CultureTypes.AllCultures)
                           where x.Name.Length > 0
                           select x;

            // Monday is kept when no culture matches the region.
            DayOfWeek firstDayOfWeek = DayOfWeek.Monday;
            // An exact name match wins and stops the loop; otherwise the last culture whose name
            // ends in the region is used. For Culture "de" and Region "at", the loop stops at
            // "de-AT", but any earlier "xx-AT" culture already sets the value along the way.
            foreach (var c in cultures)
            {
                if (c.Name.Equals(fMonth.Culture.ToLower() + "-" + fMonth.Region.ToUpper()))
                {
                    firstDayOfWeek = c.DateTimeFormat.FirstDayOfWeek;
                    break;
                }

                if (c.Name.EndsWith("-" + fMonth.Region, StringComparison.OrdinalIgnoreCase))
                    firstDayOfWeek = c.DateTimeFormat.FirstDayOfWeek;
            }
            

            base.OnApplyTemplate();

            container = GetTemplateChild("PART_Container") as Border;

            // The check is an exact, case-sensitive "he", and it applies only to one-month pages.
            if (fMonth.Culture.Equals("he") && fMonth.MonthsPerPage == 1)
            {
                var hebCal = new HebrewCal { Month = fMonth.Month, Year = fMonth.Year };

                // A child that is already in place is kept, so applying the template again does
                // not replace the calendar.
                if (container.Child == null)
                    container.Child = hebCal;
                return;
            }

            // Width and Height are read from this control at the time the template is applied.
            var cal = new PageMonthCalendar
            {
                Month = fMonth.Month,
                Year = fMonth.Year,
                Region = fMonth.Region,
                Culture = fMonth.Culture,
                Orientation = CalendarOrientation.Horizontal,
                FirstDayOfWeek = firstDayOfWeek,
                Width = Width,
                Height = Height
            };

            cal.LoadDefault();

            if (StringUtils.HasContent(fMonth.DalvoVikStyle))
            {
                var canvas = WindowsUtils.FindAncestor<Canvas>(this);
                if (canvas != null)
                {
                    // The larger side of the enclosing Canvas is cut to an int and passed to the
                    // style engine.
                    var max = Math.Max(canvas.Width, canvas.Height);
                    cal.Background = System.Windows.Media.Brushes.Transparent;
                    new DalvoVikCalendarEngine(fMonth.DalvoVikStyle, false, (int)max).LoadStyle(cal);
                }
                // With style positioning, the calendar sits unscaled in a bare Canvas instead of
                // the Viewbox used below.
                if (fMonth.UseDalvoVikStylePosition)
                {
                    var innerCanvas = new Canvas();
                    innerCanvas.Children.Add(cal);
                    container.Child = innerCanvas;
                }
            }

            // Only an empty container gets the Viewbox, so the Canvas set just above is left
            // alone.
            if (container.Child == null)
            {
                container.Child = new Viewbox { Stretch = System.Windows.Media.Stretch.Uniform, Child = cal };
            }

            // Render runs after the calendar has been placed in the container.
            cal.Render();
        }

        public override FlexyPageItem ToFlexyPageItem(FlexyPage parent)
        {
            // Besides the month settings, the control's current Opacity is carried into the new
            // model.
            return new FlexyMonth(parent, null)
            {
                Month = fMonth.Month,
                Year = fMonth.Year,
                Region = fMonth.Region,
                Culture = fMonth.Culture,
                DalvoVikStyle = fMonth.DalvoVikStyle,
                UseDalvoVikStylePosition = fMonth.UseDalvoVikStylePosition,
                MonthsPerPage = fMonth.MonthsPerPage,
                Opacity = Opacity
            };
        }
    }
}
