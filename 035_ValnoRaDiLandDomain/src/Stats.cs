/*
 * Persists one running statistics record with order, print and money totals plus a set of per-day
 * records. The record is reached through a static cached instance: the first read of Current loads
 * the single stored record or creates and saves a new one. ResetStats deletes that cached record
 * so the next read of Current starts over. The averages are computed on each read from the stored
 * counters and the start date.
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
    public class Stats : SimpleObject
    {
        /// <summary>
        /// Process-wide cache of the statistics record; it is filled by Current and cleared by
        /// ResetStats.
        /// </summary>
        private static Stats current = null;
        public static void ResetStats()
        {
            // When nothing has been loaded yet there is nothing to delete, and the call does
            // nothing.
            if (current != null)
            {
                current.Delete();
                current = null;
            }
        }

        public static Stats Current
        {
            get
            {
                if (current == null)
                {
                    XPCollection statsCollection = new XPCollection(typeof(Stats));
                    // Only exactly one stored record is reused; with zero or more than one, a
                    // fresh record is created and saved instead.
                    if (statsCollection.Count == 1)
                    {
                        current = statsCollection[0] as Stats;
                    }
                    else
                    {
                        current = new Stats();
                        current.Save();
                    }
                }
                return current;
            }
        }

        private DateTime startDate = DateTime.Now;
        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        public int NoOfDays
        {
            // Convert.ToInt32 rounds to the nearest whole day, with halves going to the even
            // number: 1.5 days gives 2, 2.5 days gives 2, and 0.4 days gives 0.
            get { return Convert.ToInt32((DateTime.Now - startDate).TotalDays); }
        }

        private int noOfOrders = 0;
        public int NoOfOrders
        {
            get { return noOfOrders; }
            set { noOfOrders = value; }
        }

        public double AvgOrdersPerDay
        {
            get
            {
                int noOfDays = this.NoOfDays;
                // While fewer than half a day has passed, NoOfDays is 0. In that case the raw
                // order count is returned instead of dividing by zero.
                if (noOfDays != 0)
                {
                    return Convert.ToDouble(this.NoOfOrders) / Convert.ToDouble(noOfDays);
                }
                return this.NoOfOrders;
            }
        }

        private int noOfPrints = 0;
        public int NoOfPrints
        {
            get { return noOfPrints; }
            set { noOfPrints = value; }
        }

        public double AvgPrintsPerOrder
        {
            get 
            {
                // With no orders, the print count is returned as it is: 0 orders and 5 prints
                // gives 5.
                if (this.NoOfOrders != 0)
                {
                    return Convert.ToDouble(this.NoOfPrints) / Convert.ToDouble(this.NoOfOrders);
                }
                return this.NoOfPrints;
            }
        }

        private decimal total = new decimal(0);
        public decimal Total
        {
            get { return total; }
            set { total = value; }
        }

        private decimal totalPaid = new decimal(0);
        public decimal TotalPaid
        {
            get { return totalPaid; }
            set { totalPaid = value; }
        }

        private decimal releasedAmount = new decimal(0);
        public decimal ReleasedAmount
        {
            get { return releasedAmount; }
            set { releasedAmount = value; }
        }

        private decimal nonReleasedAmount = new decimal(0);
        public decimal NonReleasedAmount
        {
            get { return nonReleasedAmount; }
            set { nonReleasedAmount = value; }
        }

        /// <summary>
        /// The per-day records are owned by this record through the Stats-StatsDay association.
        /// StatsDay.GetStatsDayByDate adds new days here.
        /// </summary>
        [Aggregated]
        [Association("Stats-StatsDay", typeof(StatsDay))]
        public XPCollection StatsDays
        {
            get { return base.GetCollection("StatsDays"); }
        }
    }
}
