/*
 * Runs OrderLine.SaveToPdf as a job that reports progress on a fixed 0 to 100 scale.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class SaveOrderLineToPdfJob : Job
    {
        private readonly int dpi;
        private readonly FileInfoEx fileOut;
        private readonly OrderLine orderLine;
        private readonly FileInfoEx watermarkFile;

        public SaveOrderLineToPdfJob(OrderLine orderLine, FileInfoEx fileOut, int dpi, FileInfoEx watermarkFile)
        {
            this.orderLine = orderLine;
            this.fileOut = fileOut;
            this.dpi = dpi;
            this.watermarkFile = watermarkFile;
        }

        public override bool CancellationSupported
        {
            get { return true; }
        }

        public override bool ProgressSupported
        {
            get { return true; }
        }

        protected override int GetProgressMaximum()
        {
            return 100;
        }

        /// <summary>
        /// SaveToPdf drives progress through the first callback, reported against the same maximum
        /// of 100, and calls the second to run the job's status check during the export.
        /// </summary>
        protected override void OnExecute()
        {
            this.orderLine.SaveToPdf(fileOut.FullName, this.dpi, this.watermarkFile,
                                     progressValue => this.ReportProgress(progressValue, 100),
                                     () => this.CheckStatus(true));
        }
    }
}
