/*
 * Copies the images of one order's lines into a separate folder per line under a destination
 * directory, advancing progress by one for each image copied. The order is looked up by key in a
 * new XPO Session twice: once when the progress maximum is computed and once when the job runs.
 * Both lookups pass the lines through FilterOrderLines, which a subclass may replace. When
 * ExportPassportPhotos is set, each image also gets an exported JPEG that may be resized, and any
 * .ppval file found beside the original is copied too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Imaging;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ArchiveOnUsbJob : Job
    {
        #region Fields

        private readonly string archiveName;
        private readonly DirectoryInfoEx destinationDirectory;
        /// <summary>
        /// Key of the Order to archive; each method that needs the order resolves it in its own
        /// Session rather than holding the object.
        /// </summary>
        private readonly object orderToArchiveKey;

        #endregion Fields

        #region Constructors

        public ArchiveOnUsbJob(object orderToArchiveKey, DirectoryInfoEx destinationDirectory, string archiveName)
        {
            this.orderToArchiveKey = orderToArchiveKey;
            this.destinationDirectory = destinationDirectory;
            this.archiveName = archiveName;
            // The default filter keeps every line, and ToList gives the job its own list to
            // iterate.
            FilterOrderLines = result => result.ToList();
        }

        #endregion Constructors

        #region Properties

        public override bool CancellationSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Puts OnExecute and GetDirectory into passport mode, which adds suffixed JPEG and .ppval
        /// copies and names folders by the product's passport export name.
        /// </summary>
        public bool ExportPassportPhotos { get; set; }

        /// <summary>
        /// Chooses which order lines are archived; GetProgressMaximum and OnExecute both use it, so
        /// the maximum counts the images of the same lines that get copied.
        /// </summary>
        public Func<IEnumerable<OrderLine>, List<OrderLine>> FilterOrderLines { get; set; }

        public override bool ProgressSupported
        {
            get { return true; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sums Images.Count over the filtered lines, e.g. lines with 3 and 2 images give 5, and a
        /// missing order gives 0; images whose original file is missing are counted here but never
        /// advance progress.
        /// </summary>
        protected override int GetProgressMaximum()
        {
            var result = 0;
            using (Session session = new Session())
            {
                var order = session.GetObjectByKey<Order>(orderToArchiveKey);
                if (order != null)
                {
                    foreach (var orderLine in FilterOrderLines(order.Lines))
                    {
                        result += orderLine.Images.Count;
                    }
                }
            }
            return result;
        }

        protected override void OnExecute()
        {
            // Temporary files from tc hold the passport JPEGs between export, resize and copy, and
            // are released when the context is disposed.
            using (var tc = new TemporaryContext())
            {
                using (Session session = new Session())
                {
                    var order = session.GetObjectByKey<Order>(orderToArchiveKey);
                    if (order != null)
                    {
                        order.Unprotect();

                        foreach (var orderLine in FilterOrderLines(order.Lines.ToList()))
                        {
                            // Lines without images are skipped, so GetDirectory is never called
                            // for them.
                            if (orderLine.Images.Count > 0)
                            {
                                // Zero means no resize; a size comes from the product only when
                                // DomainGlobal.IsIxvonoPrintToolFamilyProduct is set and the line
                                // has a product.
                                int exportPassportPhotosMaxSize = 0;
                                if (DomainGlobal.IsIxvonoPrintToolFamilyProduct && orderLine.Product != null)
                                {
                                    exportPassportPhotosMaxSize = orderLine.Product.GetArchiveOnUsbMaxSize(orderLine);
                                }

                                // One folder per line, chosen once before any of its images are
                                // copied.
                                var directory = GetDirectory(orderLine);
                                foreach (OrderLineImage image in orderLine.Images)
                                {
                                    var srcFile = image.GetOriginalImageFile();
                                    // An image whose original file is missing is skipped without a
                                    // progress step.
                                    if (srcFile.Exists)
                                    {
                                        if (ExportPassportPhotos)
                                        {
                                            // The type suffix falls back to the line description
                                            // and is replaced by the product's passport export
                                            // name when the line has a product.
                                            string type = StringUtils.OrDefault(orderLine.Description);
                                            if (orderLine.Product != null)
                                            {
                                                type = StringUtils.OrDefault(orderLine.Product.GetExportPassportPhotosProductNameByOrderLine(orderLine));
                                            }

                                            var destFile = directory.GetUniqueChildFile(PathUtils.AppendSuffixToFileName(image.OriginalName, "_" + type));
                                            // The export goes to a temporary .jpg so the resize
                                            // can work on it in place before the result is copied
                                            // into the folder under a name not yet taken.
                                            var tmpFile = tc.GetFile().GetFileWithChangedExtension(".jpg");

                                            image.ExportTo(tmpFile.FullName);
                                            if (exportPassportPhotosMaxSize > 0)
                                            {
                                                // For a max size of 600 the argument is "-resize
                                                // 600x600 -quality 92", which ImageMagick treats as
                                                // fitting the image within a 600 by 600 box while
                                                // keeping its aspect ratio.
                                                ImagingUtils.Magick(tmpFile.FullName, tmpFile.FullName, new List<string>() { string.Format("-resize {0}x{0} -quality 92", exportPassportPhotosMaxSize) });
                                            }
                                            tmpFile.CopyTo(destFile.FullName, true);

                                            // A .ppval file with the same base name as the
                                            // original image, if present, is copied using the same
                                            // type suffix followed by "_Biometric test results".
                                            var ppvalFile = image.GetOriginalImageFile().GetFileWithChangedExtension(".ppval");
                                            if (ppvalFile.Exists)
                                            {
                                                var destPpvalFile = directory.GetUniqueChildFile(PathUtils.AppendSuffixToFileName(image.OriginalName, "_" + type + "_Biometric test results"));
                                                ppvalFile.CopyTo(destPpvalFile.FullName, true);
                                            }
                                        }
                          
                                        // The original file is copied in every mode, under its own
                                        // unused name, so the passport copy never takes its place.
                                        var destFile2 = directory.GetUniqueChildFile(image.OriginalName);
                                        srcFile.CopyTo(destFile2.FullName, true);

                                        // Rotation is applied to the archived copy only and saved
                                        // over it; the source file is left as it was.
                                        if (image.Angle != 0)
                                        {
                                            using (var originalImage = ImagingUtils.OpenImage(destFile2.FullName))
                                            {
                                                originalImage.Rotate(image.Angle);
                                                originalImage.Save(destFile2.FullName);
                                            }
                                        }

                                        // One step per copied image, which matches the
                                        // GetProgressMaximum count when every original file
                                        // exists.
                                        IncrementProgressValue(1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Example: for today's date, order number 17, product Prints and archiveName Backup, the
        /// name is the date as yyyy-MM-dd followed by _17_Prints_Backup.
        /// </summary>
        private DirectoryInfoEx GetDirectory(OrderLine orderLine)
        {
            // A line without a product is named after its description instead.
            var directoryName = DateTime.Today.ToString("yyyy-MM-dd") + "_" + orderLine.Order.DisplayedNumber + "_" + StringUtils.OrDefault(orderLine.Product != null ? orderLine.Product.Name : orderLine.Description);
            // In passport mode the last part becomes the product's passport export name, while the
            // date and number stay the same.
            if (ExportPassportPhotos && orderLine.Product != null)
            {
                directoryName = DateTime.Today.ToString("yyyy-MM-dd") + "_" + orderLine.Order.DisplayedNumber + "_" + StringUtils.OrDefault(orderLine.Product.GetExportPassportPhotosProductNameByOrderLine(orderLine));
            }

            // A null or empty archiveName adds nothing to the name.
            if (!String.IsNullOrEmpty(archiveName))
            {
                directoryName += "_" + archiveName;
            }
            return destinationDirectory.GetUniqueChildDirectory(directoryName);
        }

        #endregion Methods
    }
}
