/*
 * Holds statistics for one calendar day, with order and print counts and a money total, linked to
 * the shared Stats record. GetStatsDayByDate cuts the given time down to its date and looks up the
 * stored day with that date. If none exists, it creates one and attaches it to Stats.Current, so a
 * day record is always returned. Name gives the Italian weekday name for the stored date.
 */
using System;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;

using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

using Atalasoft.Imaging;

using ValnoRa.Common;

namespace ValnoRa.DiLand.Domain
{
    public class StatsDay : SimpleObject
    {
        public static StatsDay GetStatsDayByDate(DateTime dt)
        {
            // Rebuilding the value from year, month and day drops the time of day, so 14:30 and
            // 09:00 on the same date both become midnight and match the same record.
            DateTime date = new DateTime(dt.Year, dt.Month, dt.Day);
            CriteriaOperator cri = new BinaryOperator("Date", date);
            StatsDay statsDay = DevExpress.Xpo.Session.DefaultSession.FindObject(typeof(StatsDay), cri, false) as StatsDay;
            if (statsDay == null)
            {
                statsDay = new StatsDay();
                statsDay.Date = date;
                // The new day is attached to the shared statistics record but is not saved here;
                // the caller has to save it.
                Stats.Current.StatsDays.Add(statsDay);
            }
            return statsDay;
        }

        private Stats stats;

        [Association("Stats-StatsDay")]
        public Stats Stats
        {
            get { return stats; }
            set { stats = value; }
        }

        /// <summary>
        /// Stays MaxValue until a date is assigned, as GetStatsDayByDate does for new days.
        /// </summary>
        private DateTime date = DateTime.MaxValue;
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        public string Name
        {
            get
            {
                System.DayOfWeek day = date.DayOfWeek;
                switch (day)
                {
                    case System.DayOfWeek.Monday:
                        return "Lunedì";
                    case System.DayOfWeek.Tuesday:
                        return "Martedì";
                    case System.DayOfWeek.Wednesday:
                        return "Mercoledì";
                    case System.DayOfWeek.Thursday:
                        return "Giovedì";
                    case System.DayOfWeek.Friday:
                        return "Venerdì";
                    case System.DayOfWeek.Saturday:
                        return "Sabato";
                    case System.DayOfWeek.Sunday:
                        return "Domenica";
                    // Every DayOfWeek member has its own case, so this branch is reached only for
                    // values outside the seven defined days.
                    default:
                        return string.Empty;
                }
            }
        }

        private int noOfOrders = 0;
        public int NoOfOrders
        {
            get { return noOfOrders; }
            set { noOfOrders = value; }
        }

        private int noOfPrints = 0;
        public int NoOfPrints
        {
            get { return noOfPrints; }
            set { noOfPrints = value; }
        }

        private decimal total = new decimal(0);
        public decimal Total
        {
            get { return total; }
            set { total = value; }
        }
    }
}
