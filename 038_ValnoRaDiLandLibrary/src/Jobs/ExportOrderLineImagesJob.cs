using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Copies the original file of every image of the lines into the folder, in a subfolder per
    /// order named after its number; an image whose file is gone is skipped.
    /// </summary>
    public class ExportOrderLineImagesJob : Job
    {
        private readonly DirectoryInfoEx targetDirectory;
        private readonly ICollection<OrderLine> orderLines;

        public ExportOrderLineImagesJob(DirectoryInfoEx targetDirectory, ICollection<OrderLine> orderLines)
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
            var images = orderLines.SelectMany(x => x.Images).ToList();
            int index = 0;
            foreach (var image in images)
            {
                var source = image.GetOriginalImageFile();
                if (source != null && source.Exists)
                {
                    var directory = targetDirectory.GetChildDirectory(image.OrderLine.Order.DisplayedNumber, true);
                    source.CopyTo(directory.GetChildFile(source.Name).FullName, true);
                }

                ReportProgress(++index, images.Count);
            }
        }
    }
}
