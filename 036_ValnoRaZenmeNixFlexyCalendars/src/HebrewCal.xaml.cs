/*
 * User control that shows a Gregorian month as a right-to-left grid, with Hebrew date, holiday and
 * parasha text taken from an embedded HebrewCal.xml resource. The constructor and any change to
 * the Month or Year dependency properties run UpdateMonths. UpdateMonths sets the two month
 * captions and then calls Load, which builds the Day cells row by row and hands them to the XAML
 * list. After a change, DataContext is reset to the control itself so bindings pick up the new
 * captions.
 */
using System;
using System.Xml.Linq;
using System.Windows.Controls;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using ValnoRa.Base.SL;


namespace ValnoRa.ZenmeNix.Flexy.Calendars
{
    public partial class HebrewCal : UserControl
    {
        /// <summary>
        /// One grid cell; padding cells before the first day or after the last keep every property
        /// null.
        /// </summary>
        public class Day
        {
            public string GregorianDay { get; set; }
            public string HebrewDay { get; set; }
            public string Holiday { get; set; }
            public string Parasha { get; set; }
            public Brush Background { get; set; }
        }

        #region Properties

        /// <summary>
        /// Seven weekday captions split on tabs and reversed, so their order matches the reversed
        /// rows built in Load.
        /// </summary>
        public List<string> DayOfWeeks { get; set; }

        public string GregorianMonth { get; private set; }

        public string HebrewMonth { get; private set; }

        /// <summary>
        /// Month number 1–12, passed straight into DateTime and the XML lookup; defaults to 9.
        /// </summary>
        public int Month
        {
            get { return (int)GetValue(MonthProperty); }
            set { SetValue(MonthProperty, value); }
        }

        public static readonly DependencyProperty MonthProperty =
            DependencyProperty.Register("Month", typeof(Int32), typeof(HebrewCal),
            new PropertyMetadata(9, OnDateChanged));

        public int Year
        {
            get { return (int)GetValue(YearProperty); }
            set { SetValue(YearProperty, value); }
        }

        public static readonly DependencyProperty YearProperty =
            DependencyProperty.Register("Year", typeof(Int32), typeof(HebrewCal),
            new PropertyMetadata(2014, OnDateChanged));

        /// <summary>
        /// GregorianMonth and HebrewMonth are plain properties. Clearing and reassigning
        /// DataContext makes bindings read them again after the rebuild.
        /// </summary>
        private static void OnDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var cal = (HebrewCal)d;
            cal.UpdateMonths();
            cal.DataContext = null;
            cal.DataContext = cal;
        }

        #endregion

        #region Ctor

        /// <summary>
        /// The month is built here first; Month and Year change callbacks rebuild the grid when
        /// they are set later.
        /// </summary>
        public HebrewCal()
        {
            InitializeComponent();
            DataContext = this;
            LoadDayOfWeeks();
            UpdateMonths();
        }

        #endregion

        #region Private

        /// <summary>
        /// Reads and parses the embedded XML; the stream is disposed as soon as the document is
        /// loaded.
        /// </summary>
        private XDocument GetHebrewCalData()
        {
            using (var stream = Application.GetResourceStream(new Uri("/ValnoRa.ZenmeNix.Flexy.Calendars.SL;component/HebrewCal.xml", UriKind.Relative)).Stream)
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// Fills at most 41 slots. Blank cells are added until the weekday counter, which starts at
        /// Sunday, reaches the 1st's weekday. From then on, each date gets a cell built from the
        /// Date element whose GregorianDate matches it. September 2014 starts on Monday, so one
        /// blank Sunday cell comes before day 1.
        /// </summary>
        private void Load()
        {
            var doc = GetHebrewCalData();
            var list = new List<Day>();
            var firstDay = new DateTime(Year, Month, 1);

            var month = firstDay;
            var dayOfWeek = firstDay.DayOfWeek;
            var iterator = DayOfWeek.Sunday;
            var shouldUseDay = false;
            var days = new List<Day>();
            for (int i = 1; i < 42; i++)
            {
                if (dayOfWeek == iterator || shouldUseDay)
                {
                    shouldUseDay = true;
                    var element = doc.Descendants("Date").FirstOrDefault(n =>
                        {
                            // GregorianDate must be in dd/MM/yyyy form, otherwise ParseExact
                            // throws. The whole Date list is scanned for every day.
                            var dt = DateTime.ParseExact(n.Attribute("GregorianDate").Value, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                            return dt.Day == firstDay.Day && dt.Month == firstDay.Month && dt.Year == firstDay.Year;
                        });
                    if (element != null)
                    {
                        // U+200F is the right-to-left mark, appended to the Parasha and Holiday
                        // text. Saturdays get a light gray background.
                        days.Add(new Day()
                        {
                            Background = firstDay.DayOfWeek == DayOfWeek.Saturday ?
                            Compatibility.Brushes.LightGray : Compatibility.Brushes.Transparent,
                            GregorianDay = firstDay.Day.ToString(),
                            Parasha = element.Attribute("Parasha").Value + '\u200F',
                            HebrewDay = element.Attribute("HebrewDate").Value,
                            Holiday = element.Attribute("Holiday").Value + '\u200F',
                        });
                        firstDay = firstDay.AddDays(1);
                        // This break skips the row check below, so the code after the loop flushes
                        // the final row even when it is already full.
                        if (firstDay.Month != month.Month)
                            break;
                    }
                }
                else
                {
                    days.Add(new Day());
                    iterator = (DayOfWeek)(iterator + 1);
                }

                if (days.Count == 7)
                {
                    // Rows are collected Sunday first and then reversed, so Sunday sits at the
                    // right edge in right-to-left order.
                    days.Reverse();
                    list.AddRange(days);
                    days.Clear();
                }
            }

            // Pads the last partial row with blank cells to seven before reversing it.
            while (days.Count < 7)
                days.Add(new Day());
            days.Reverse();
            list.AddRange(days);
            days.Clear();

            // list here is the named XAML element, not the local variable of the same name.
            this.list.ItemsSource = list;
        }

        private void LoadDayOfWeeks()
        {
            DayOfWeeks = "ראשון	שני	שלישי	רביעי	חמישי	שישי	שבת".Split('\t').Reverse().ToList();
        }

        /// <summary>
        /// Looks up the Month element whose Month attribute equals the current Month. If none
        /// matches, the element is null and reading its Hebrew attribute throws. The Gregorian
        /// caption is the year followed by the month name in the "he" culture.
        /// </summary>
        private void UpdateMonths()
        {
            var culture = new CultureInfo("he");
            var doc = GetHebrewCalData();
            var month = doc.Descendants("Month")
                .FirstOrDefault(n => int.Parse(n.Attribute("Month").Value) == Month);
            GregorianMonth = Year + " " + culture.DateTimeFormat.GetMonthName(Month);
            HebrewMonth = month.Attribute("Hebrew").Value;
            Load();
        }
        #endregion
    }
}
