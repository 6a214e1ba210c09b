/*
 * Holds one region's holidays as two parts: a list of weekly rest days and a map from date to
 * caption. GetInstance reads the embedded Holidays.xml once for each year in the range. For each
 * read it finds the C element whose N matches the region ignoring case, adds its DaysOfHoliday
 * weekdays, and adds the child dates that fall in that year. The IsHoliday overloads then check
 * the weekday list, or both parts.
 */
using System.Collections.Generic;
using System;
using System.Windows;
using System.Xml.Linq;
using System.Linq;
using System.Globalization;
using System.IO;
using ValnoRa.Base.Utils;
using ValnoRa.Base.SL;


namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    public class HolidayProvider
    {
        #region Private Data

        /// <summary>
        /// Weekly rest days. Each loaded year appends them again, so repeats can occur; Contains is
        /// unaffected.
        /// </summary>
        private List<DayOfWeek> holidayOfWeek = new List<DayOfWeek>();
        /// <summary>
        /// Keys are dates parsed with a midnight time, so a lookup matches only a DateTime with no
        /// time of day.
        /// </summary>
        private Dictionary<DateTime, string> holidays = new Dictionary<DateTime, string>();

        #endregion

        #region Ctor

        /// <summary>
        /// A yearStart greater than yearEnd loads nothing, which leaves both collections empty.
        /// </summary>
        private HolidayProvider(string culture, string region, int yearStart, int yearEnd)
        {
            for (int year = yearStart; year <= yearEnd; year++)
            {
                LoadHolidayInternal(culture, region, year);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds a new provider and reparses the resource on every call; nothing is cached.
        /// </summary>
        public static HolidayProvider GetInstance(string culture, string region, int yearStart, int yearEnd)
        {
            return new HolidayProvider(culture, region, yearStart, yearEnd);
        }

        #endregion

        #region Public members

        /// <summary>
        /// A second caption for the same date is appended. "A" followed by "B" becomes "A, B".
        /// </summary>
        public void Add(DateTime holidayDate, string holidayCaption)
        {
            if (!holidays.ContainsKey(holidayDate))
                holidays.Add(holidayDate, holidayCaption);
            else
                holidays[holidayDate] = (holidays[holidayDate] ?? string.Empty) + ", " + holidayCaption;
        }

        /// <summary>
        /// Returns null for any date not in the map, including weekly rest days.
        /// </summary>
        public string GetHolidayName(DateTime date)
        {
            if (holidays.ContainsKey(date))
                return holidays[date];
            return null;
        }

        /// <summary>
        /// Checks weekdays only and ignores dated holidays; the calendar uses it to color header
        /// cells.
        /// </summary>
        public bool IsHoliday(DayOfWeek dayOfWeek)
        {
            return (holidayOfWeek.Contains(dayOfWeek));
        }

        /// <summary>
        /// True for a weekly rest day or a listed date.
        /// </summary>
        public bool IsHoliday(DateTime date)
        {
            if (holidayOfWeek.Contains(date.DayOfWeek))
                return true;
            if (holidays.ContainsKey(date))
                return true;
            return false;
        }

        #endregion

        #region Base For all cultures


        /// <summary>
        /// If no C element matches the region, this year adds nothing. A C element without an N
        /// attribute makes the lookup throw.
        /// </summary>
        private void LoadHolidayInternal(string cultureName, string region, int year)
        {
            using (var stream = Application.GetResourceStream(new Uri("/ValnoRa.ZenmeNix.Flexy.Calendars.SL;component/Holidays.xml", UriKind.Relative)).Stream)
            {
                var document = XDocument.Load(stream);

                var countryElement = document.Descendants("C")
                  .FirstOrDefault(x => x.Attribute("N").Value.Equals(region, StringComparison.OrdinalIgnoreCase));

                if (countryElement != null)
                {
                    var regionCulture = new CultureInfo(cultureName);

                    var allCultures = Compatibility.CultureUtils.GetAllCultures().Where(x => x.Name.Length > 0);
                    foreach (var innerCulture in allCultures)
                    {
                        if (innerCulture.Name.Equals(cultureName.ToLower()
                            + "-" + region.ToUpper(), StringComparison.OrdinalIgnoreCase))
                        {
                            regionCulture = innerCulture;
                            break;
                        }

                        if (innerCulture.Name.Equals(region))
                            regionCulture = innerCulture;
                    }

                    // The comma-separated DaysOfHoliday attribute gives the rest days, with
                    // "Sunday" passed as the default.
                    var holidayOfWeek = XLinqUtils.GetAttributeValueOrDefault(countryElement, "DaysOfHoliday", "Sunday")
                        .Split(',').ToList();

                    foreach (var day in holidayOfWeek)
                    {
                        // Parsing ignores case; a name that is not a DayOfWeek throws.
                        var dayOfWeek = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), day.ToString(), true);
                        this.holidayOfWeek.Add(dayOfWeek);
                    }
                    foreach (var f in countryElement.Elements())
                    {
                        var key = f.Attribute("D").Value;
                        var value = f.Attribute("N").Value;
                        // D must be in dd/MM/yyyy form. Only dates in the year being loaded are
                        // kept, so a multi-year range adds each date once.
                        var dateTime = DateTime.ParseExact(key, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                        if (dateTime.Year == year)
                            Add(dateTime, value);
                    }
                }
            }
        }

        #endregion
    }
}
