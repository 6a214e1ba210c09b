using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using ValnoRa.ZenmeNix.Flexy.Calendars;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The month of a calendar page: a grid of weeks, or its days on one line. The month style of
    /// the calendar styles gives the first day of the week (FirstDayOfWeek) and the font
    /// (FontFamily) when it has them.
    /// </summary>
    public static class CalendarBuilder
    {
        public static FrameworkElement GetGridMonthControl(bool isPreview, int year, int month, string region, string culture, XElement monthStyle, bool severalMonthsPerPage, bool isVertical)
        {
            var calendar = new PageMonthCalendar
            {
                Year = year,
                Month = month,
                Region = region,
                Culture = culture,
                Width = 700,
                Height = isVertical || severalMonthsPerPage ? 700 : 500
            };
            calendar.LoadDefault();
            calendar.FirstDayOfWeek = GetFirstDayOfWeek(culture, monthStyle);
            var fontFamily = GetAttribute(monthStyle, "FontFamily");
            if (fontFamily != null)
            {
                calendar.FontFamily = new FontFamily(fontFamily);
            }
            calendar.Render();
            return calendar;
        }

        public static FrameworkElement GetLinearMonthControl(int year, int month, string region, string culture, XElement monthStyle)
        {
            var cultureInfo = new CultureInfo(culture);
            var holidays = HolidayProvider.GetInstance(culture, region, year, year);
            var days = new StackPanel { Orientation = Orientation.Horizontal };
            var fontFamily = GetAttribute(monthStyle, "FontFamily");
            for (var day = new DateTime(year, month, 1); day.Month == month; day = day.AddDays(1))
            {
                bool holiday = day.DayOfWeek == DayOfWeek.Sunday || (holidays != null && holidays.IsHoliday(day));
                var cell = new StackPanel { Margin = new Thickness(2) };
                cell.Children.Add(new TextBlock { Text = day.ToString("ddd", cultureInfo).Substring(0, 2), HorizontalAlignment = HorizontalAlignment.Center });
                cell.Children.Add(new TextBlock { Text = day.Day.ToString(cultureInfo), FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center });
                foreach (TextBlock text in cell.Children)
                {
                    text.Foreground = holiday ? Brushes.Red : Brushes.Black;
                    if (fontFamily != null)
                    {
                        text.FontFamily = new FontFamily(fontFamily);
                    }
                }
                days.Children.Add(cell);
            }
            var result = new StackPanel();
            result.Children.Add(new TextBlock { Text = cultureInfo.TextInfo.ToTitleCase(new DateTime(year, month, 1).ToString("MMMM yyyy", cultureInfo)), FontWeight = FontWeights.Bold });
            result.Children.Add(days);
            return result;
        }

        private static string GetAttribute(XElement monthStyle, string name)
        {
            var attribute = monthStyle == null ? null : monthStyle.Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        private static DayOfWeek GetFirstDayOfWeek(string culture, XElement monthStyle)
        {
            DayOfWeek result;
            var value = GetAttribute(monthStyle, "FirstDayOfWeek");
            return value != null && Enum.TryParse(value, out result) ? result : new CultureInfo(culture).DateTimeFormat.FirstDayOfWeek;
        }
    }
}
