/*
 * Exports statistics workbooks for recent complete periods into Daily, Weekly and Monthly
 * subfolders of a directory, as chosen by the constructor flags. OnExecute works out each period's
 * start and exclusive end. DoExport makes that end inclusive, names the file by machine
 * description and dates, and skips any period whose file already exists, so repeated runs only add
 * periods that are missing.
 */
using System;
using System.IO;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
    public partial class AutoExportStatsJob : Job
    {
        #region Fields

        private readonly DirectoryInfoEx directory;
        private readonly bool daily;
        private readonly bool weekly;
        private readonly bool monthly;
        private readonly string machineDescription;

        #endregion Fields

        #region Constructors

        public AutoExportStatsJob(string machineDescription, DirectoryInfoEx directory, bool daily, bool weekly, bool monthly)
        {
            this.machineDescription = machineDescription;
            this.directory = directory;
            this.daily = daily;
            this.weekly = weekly;
            this.monthly = monthly;            
        }

        #endregion Constructors

        #region Properties

        public override bool CancellationSupported
        {
            get { return false; }
        }

        public override bool ProgressSupported
        {
            get { return false; }
        }

        #endregion Properties

        #region Methods

        protected override void OnExecute()
        {
            if (daily)
            {
                var date = DateTime.Today;
                // Covers the seven days before today, each running from midnight to the next
                // midnight; today itself is not exported.
                for (var i = 0; i < 7; i++)
                {
                    date = date.AddDays(-1);

                    var from = date;
                    var to = from.AddDays(1);

                    DoExport("Daily", from, to);
                }
            }

            if (weekly)
            {
                var date = DateTime.Today;
                // Steps back to this week's Monday, staying on today if it is already Monday, then
                // exports the four preceding Monday-to-Sunday weeks.
                while (date.DayOfWeek != DayOfWeek.Monday)
                {
                    date = date.AddDays(-1);
                }

                for (var i = 0; i < 4; i++)
                {
                    date = date.AddDays(-7);

                    var from = date;
                    var to = from.AddDays(7);

                    DoExport("Weekly", from, to);
                }
            }

            if (monthly)
            {
                // Covers the three calendar months before the current one, each starting on its
                // first day.
                var date = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                for (var i = 0; i < 3; i++)
                {
                    date = date.AddMonths(-1);

                    var from = date;
                    var to = from.AddMonths(1);

                    DoExport("Monthly", from, to);
                }
            }
        }

        private void DoExport(string name, DateTime from, DateTime to)
        {
            // Subtracting one second turns the exclusive end into the last second of the period,
            // e.g. a daily end at the next midnight becomes 23:59:59 of the same day, so from and
            // to share a date.
            to = to.AddSeconds(-1);

            var d = directory.GetChildDirectory(name);

            var dateFrom = from.ToString("yyyyMMdd");
            var dateTo = to.ToString("yyyyMMdd");
            var dateSuffix = String.Join("_", new[] { dateFrom, dateTo });
            // A single-day period uses one date in the name instead of a from_to pair.
            if (String.Equals(dateFrom, dateTo))
            {
                dateSuffix = dateFrom;
            }
            // Parts for which StringUtils.HasContent is false are left out, so with no machine
            // description the name is Statistics followed by the date suffix.
            var fileName = String.Join("_", new[] { "Statistics", machineDescription, dateSuffix}.Where(x => StringUtils.HasContent(x)));
            var f = d.GetChildFile(fileName + ".xlsx");
            // An existing file is never regenerated, so a period that was already exported keeps
            // its first contents.
            if (f.Exists)
            {
                return;
            }
            StatsUtils.ExportToExcel(f.FullName, from, to);
        }

        #endregion Methods
    }
}
