using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Composes every page of the lines (a page composed before is reused) and copies it into the
    /// folder, in a subfolder per order named after its number.
    /// </summary>
    public class ExportOrderLinePagesJob : Job
    {
        private readonly DirectoryInfoEx targetDirectory;
        private readonly ICollection<OrderLine> orderLines;

        public ExportOrderLinePagesJob(DirectoryInfoEx targetDirectory, ICollection<OrderLine> orderLines)
        {
            this.targetDirectory = targetDirectory;
            this.orderLines = orderLines;
        }

        public override bool ProgressSupported
        {
            get { return true; }
        }

        protected override void OnExecute()
        {
            var pages = orderLines.SelectMany(x => x.Pages).ToList();
            int index = 0;
            foreach (var page in pages)
            {
                var composed = page.Compose();
                var directory = targetDirectory.GetChildDirectory(page.OrderLine.Order.DisplayedNumber, true);
                composed.CopyTo(directory.GetChildFile(composed.Name).FullName, true);
                ReportProgress(++index, pages.Count);
            }
        }
    }
}
