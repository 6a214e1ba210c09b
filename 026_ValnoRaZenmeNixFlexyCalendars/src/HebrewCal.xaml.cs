/*
 * WPF month view that shows Gregorian days next to the Hebrew date, Parasha and holiday text from
 * an embedded XML resource, with weeks laid out right to left. Month and Year are dependency
 * properties, and changing either runs UpdateMonths. That sets the two header strings, then calls
 * Load to rebuild the day list. The constructor makes the control its own DataContext and performs
 * the first update with the defaults, September 2014.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using System.Globalization;

namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    /// <summary>
    /// Interaction logic for HebrewCal.xaml
    /// </summary>
    public partial class HebrewCal : UserControl
    {
        public HebrewCal()
        {
            InitializeComponent();
            DataContext = this;
            LoadDayOfWeeks();
            UpdateMonths();

        }

        public List<string> DayOfWeeks { get; set; }

        public string GregorianMonth
        {
            get { return (string)GetValue(GregorianMonthProperty); }
            private set { SetValue(GregorianMonthProperty, value); }
        }

        public string HebrewMonth
        {
            get { return (string)GetValue(HebrewMonthProperty); }
            private set { SetValue(HebrewMonthProperty, value); }
        }

        public int Month
        {
            get { return (int)GetValue(MonthProperty); }
            set { SetValue(MonthProperty, value); }
        }

        public int Year
        {
            get { return (int)GetValue(YearProperty); }
            set { SetValue(YearProperty, value); }
        }


        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == HebrewCal.MonthProperty)
                this.UpdateMonths();
            if (e.Property == HebrewCal.YearProperty)
                this.UpdateMonths();
        }
        /// <summary>
        /// Opens and parses HebrewCal.xml from the assembly resources on every call, so one
        /// UpdateMonths parses it twice, once directly and once in Load.
        /// </summary>
        private XDocument GetHebrewCalData()
        {
            using (Stream stream = Application.GetResourceStream(new Uri("/ValnoRa.ZenmeNix.Flexy.Calendars;component/HebrewCal.xml", UriKind.Relative)).Stream)
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// Builds Sunday-first weeks of seven Day items: blanks until the weekday of the 1st, then
        /// one item per date found in the XML, stopping once the month's last day is added.
        /// </summary>
        private void Load()
        {
            XDocument calendar = GetHebrewCalData();

            List<Day> listDays = new List<Day>();
            DateTime firstDay = new DateTime(this.Year, this.Month, 1);

            DateTime keyDay = firstDay;
            DayOfWeek firstDayOfWeek = firstDay.DayOfWeek;

            DayOfWeek calDayOfWeek = DayOfWeek.Sunday;

            bool exit = false;

            List<Day> week = new List<Day>();
            for (int i = 1; i < 42; i++)
            {
                // calDayOfWeek climbs past Saturday after the first week. By then exit is already
                // true, since the 1st always matches within the first seven steps.
                if ((firstDayOfWeek == calDayOfWeek) || exit)
                {
                    exit = true;
                    // For each day, all Date elements are scanned and each GregorianDate is parsed
                    // as dd/MM/yyyy.
                    var date = calendar.Descendants("Date").FirstOrDefault(n =>
                        {
                            DateTime gregDate = DateTime.ParseExact(n.Attribute("GregorianDate").Value, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            return gregDate.Day == firstDay.Day && gregDate.Month == firstDay.Month && gregDate.Year == firstDay.Year;
                        });


                    // A date missing from the XML adds no cell and does not advance firstDay, so
                    // the next step looks it up again; the loop runs at most 41 times.
                    if (date != null)
                    {
                        // Saturdays are shaded light gray, and Parasha and Holiday are ended with
                        // a Unicode right-to-left mark.
                        week.Add(new Day
                        {
                            Background = (firstDay.DayOfWeek == DayOfWeek.Saturday) ? Brushes.LightGray : Brushes.Transparent,
                            GregorianDay = firstDay.Day.ToString(),
                            Parasha = date.Attribute("Parasha").Value + '\u200f',
                            HebrewDay = date.Attribute("HebrewDate").Value,
                            Holiday = date.Attribute("Holiday").Value + '\u200f'
                        });
                        firstDay = firstDay.AddDays(1);
                        if (firstDay.Month != keyDay.Month)
                            break;
                    }

                }
                else
                    week.Add(new Day());
                calDayOfWeek = calDayOfWeek + 1;
                if (week.Count == 7)
                {
                    // Each full week is reversed so Sunday ends up last, matching the reversed
                    // weekday captions.
                    week.Reverse();
                    listDays.AddRange(week);
                    week.Clear();
                }
            }
            // The final partial week is padded with blank days to seven, then reversed the same
            // way.
            while (week.Count < 7)
                week.Add(new Day());

            week.Reverse();
            listDays.AddRange(week);
            week.Clear();

            list.ItemsSource = listDays;
        }
        private void LoadDayOfWeeks()
        {
            var string1 = "ראשון\tשני\tשלישי\tרביעי\tחמישי\tשישי\tשבת";
            // Splits seven tab-separated names and reverses them, in line with the reversed week
            // rows.
            DayOfWeeks = string1.Split('\t').AsEnumerable().Reverse().ToList();
        }
        private void UpdateMonths()
        {
            CultureInfo gregorian = new CultureInfo("he");
            var calendar = GetHebrewCalData();

            // Matches on the Month attribute only, so a Gregorian month gets the same Hebrew label
            // every year. If nothing matches, month is null and reading its Hebrew attribute
            // throws.
            var month = calendar.Descendants("Month").FirstOrDefault(n => int.Parse(n.Attribute("Month").Value) == this.Month);

            // Year 2014 and Month 9 yield "2014 " followed by the name of September from the "he"
            // culture.
            GregorianMonth = this.Year + " " + gregorian.DateTimeFormat.GetMonthName(this.Month);
            HebrewMonth = month.Attribute("Hebrew").Value;
            Load();
        }
        public class Day
        {
            public Brush Background { get; set; }
            public string GregorianDay { get; set; }
            public string HebrewDay { get; set; }
            public string Holiday { get; set; }
            public string Parasha { get; set; }
        }

        /// <summary>
        /// Defaults 9 and 2014 are what the constructor shows until Month or Year is set.
        /// </summary>
        public static readonly DependencyProperty MonthProperty =
                   DependencyProperty.Register("Month", typeof(int), typeof(HebrewCal), new PropertyMetadata(9));

        public static readonly DependencyProperty YearProperty =
            DependencyProperty.Register("Year", typeof(int), typeof(HebrewCal), new PropertyMetadata(2014));

        /// <summary>
        /// Registered privately and paired with private setters, so only this class writes the
        /// header texts.
        /// </summary>
        private static readonly DependencyProperty GregorianMonthProperty =
            DependencyProperty.Register("GregorianMonth", typeof(string), typeof(HebrewCal), new PropertyMetadata(null));

        private static readonly DependencyProperty HebrewMonthProperty =
            DependencyProperty.Register("HebrewMonth", typeof(string), typeof(HebrewCal), new PropertyMetadata(null));

    }

}
