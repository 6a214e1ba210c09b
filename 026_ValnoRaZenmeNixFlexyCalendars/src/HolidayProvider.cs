/*
 * Answers whether a date or weekday is a holiday and what it is called, using per-region data from
 * the embedded Holidays.xml. Instances come only from GetInstance, because the constructor is
 * private. The constructor loads each year in the range. Each load reopens the resource and adds
 * the region's weekly rest days and its dated entries for that year, and Add merges captions that
 * share a date.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Globalization;
using ValnoRa.Base.Utils;

namespace ValnoRa.ZenmeNix.Flexy.Calendars
{

    public class HolidayProvider
    {
        private List<DayOfWeek> holidayOfWeek = new List<DayOfWeek>();
        /// <summary>
        /// Keys are midnight DateTime values from ParseExact, so lookups match only dates with no
        /// time part.
        /// </summary>
        private Dictionary<DateTime, String> holidays = new Dictionary<DateTime, String>();

        private HolidayProvider(string culture, string region, int yearStart, int yearEnd)
        {
            for (int year = yearStart; year <= yearEnd; year++)
                this.LoadHolidayInternal(culture, region, year);
        }

        /// <summary>
        /// Passes yearEnd + 1 on, so GetInstance("it", "it", 2014, 2014) loads both 2014 and 2015.
        /// </summary>
        public static HolidayProvider GetInstance(string culture, string region, int yearStart, int yearEnd)
        {
            return new HolidayProvider(culture, region, yearStart, yearEnd + 1);
        }
        /// <summary>
        /// A second caption for the same date is appended: "A" then "B" gives "A, B".
        /// </summary>
        public void Add(DateTime holidayDate, string holidayCaption)
        {
            if (!this.holidays.ContainsKey(holidayDate))
                this.holidays.Add(holidayDate, holidayCaption);
            else
                this.holidays[holidayDate] = (this.holidays[holidayDate] ?? string.Empty) + ", " + holidayCaption;
        }

        public string GetHolidayName(DateTime date)
        {
            if (this.holidays.ContainsKey(date))
                return this.holidays[date];
            return null;
        }

        public bool IsHoliday(DayOfWeek dayOfWeek)
        {
            return this.holidayOfWeek.Contains(dayOfWeek);
        }

        /// <summary>
        /// The weekly rest-day rule is checked before the dated entries.
        /// </summary>
        public bool IsHoliday(DateTime date)
        {
            if (this.holidayOfWeek.Contains(date.DayOfWeek))
                return true;
            if (this.holidays.ContainsKey(date))
                return true;
            return false;
        }
        private void LoadHolidayInternal(string cultureName, string region, int year)
        {
            using (Stream stream = Application.GetResourceStream(new Uri("/ValnoRa.ZenmeNix.Flexy.Calendars;component/Holidays.xml", UriKind.Relative)).Stream)
            {
                var holidays = XDocument.Load(stream);

                // The region element is the first "C" whose "N" attribute equals region, ignoring
                // case; without one, that year adds nothing.
                var cultureElement = holidays.Descendants("C").FirstOrDefault(x => x.Attribute("N").Value.Equals(region, StringComparison.OrdinalIgnoreCase));

                if (cultureElement != null)
                {
                    var requestedCulture = new CultureInfo(cultureName);
                    var allCultures = CultureInfo.GetCultures(CultureTypes.AllCultures).Where(x => x.Name.Length > 0);
                    foreach (var culture in allCultures)
                    {
                        if (culture.Name.Equals(cultureName.ToLower() + "-" + region.ToUpper(), StringComparison.OrdinalIgnoreCase))
                        {
                            break;
                        }
                        else if (culture.Name.Equals(region))
                            continue;
                    }
                    // DaysOfHoliday defaults to "Sunday", and its comma-separated names are parsed
                    // as DayOfWeek, so an unknown name throws. Loading several years adds the same
                    // weekdays again, which Contains does not mind.
                    var daysOfHoliday = cultureElement.GetAttributeValueOrDefault("DaysOfHoliday", "Sunday").Split(new char[] { ',' }).ToList();

                    foreach (var string1 in daysOfHoliday)
                    {
                        var day = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), string1);
                        this.holidayOfWeek.Add(day);
                    }

                    foreach (XElement element in cultureElement.Elements())
                    {
                        var date = element.Attribute("D").Value;
                        var title = element.Attribute("N").Value;

                        // Entries are dated dd/MM/yyyy, and only those in the year being loaded
                        // are kept.
                        var dat = DateTime.ParseExact(date, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                        if (dat.Year == year)
                            this.Add(dat, title);
                    }
                }
            }
        }
    }
}
