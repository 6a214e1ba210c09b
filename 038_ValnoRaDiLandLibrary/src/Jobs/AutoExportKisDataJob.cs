/*
 * Writes two export files into one given directory by running two other jobs one after the other:
 * a digital-signage archive, Slideshow.zip, then a product price file, Prices.txt. Each inner job
 * is created and executed synchronously inside OnExecute, and the outer job reports support for
 * neither cancellation nor progress.
 */
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs {
    public class AutoExportKisDataJob : Job {
        private readonly DirectoryInfoEx directory;

        public AutoExportKisDataJob(DirectoryInfoEx directory) {
            this.directory = directory;
        }

        public override bool CancellationSupported {
            get { return false; }
        }

        public override bool ProgressSupported {
            get { return false; }
        }

        protected override void OnExecute() {
            ExportDigitalSignage();
            ExportPrices();
        }

        private void ExportDigitalSignage() {
            var file = directory.GetChildFile("Slideshow.zip");

            var job = new ExportDataJob(file) {
                ExportDigitalSignageOnly = true
            };
            job.Execute();
        }

        private void ExportPrices() {
            var file = directory.GetChildFile("Prices.txt");

            var job = new ExportProductPricesJob(file);
            job.Execute();
        }
    }
}
