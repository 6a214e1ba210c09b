/*
 * Prints an order's images to a configured printer by one of two paths, chosen by the PrintSystem
 * setting, which in Auto mode is worked out from the printer name. The WindowsPrinter path adds
 * each order line once per copy, then loads and optionally flips each prepared image. It prints
 * them through an Atalasoft ImagePrintDocument, whose QueryPageSettings handler takes each page's
 * orientation from a shared queue. The PrintSystem_Kodak and PrintSystem_New paths send prepared
 * file paths in pairs to a native ImagePrinter.dll call or to an external ValnoRa.Printer.exe
 * process. These paths pad a final odd image according to the product's EvenMode and store the
 * printed count on the order.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using XpoSes = DevExpress.Xpo.Session;
using XpoCri = DevExpress.Data.Filtering.CriteriaOperator;
using XpoOpe = DevExpress.Data.Filtering.BinaryOperator;

using ValnoRa.Common;
using ValnoRa.DiLand.Domain;
using ValnoRa.Extensions.Atalasoft.DotImage;

using Atalasoft.Imaging;
using Atalasoft.Imaging.WinControls;
using Atalasoft.Imaging.Codec;

namespace ValnoRa.DiLand.OutputProfiles.WindowsPrinter
{
    /// <summary>
    /// Printer settings are read once at construction, while paperName and queue are instance state
    /// changed during each export, so two exports running at once on one instance would share them.
    /// </summary>
    [OutputProfile(typeof(WindowsPrinterOutputProfileDescriptor))]
    public class WindowsPrinterOutputProfile : OutputProfile
    {
        /// <summary>
        /// EvenMode values come from each product's custom properties. RequestEven only affects
        /// RequestEvenImages, while PrintBlank and RepeatLastImage only pad a trailing odd image in
        /// the paired export.
        /// </summary>
        private const int EvenMode_Normal = 0;
        private const int EvenMode_RequestEven = 1;
        private const int EvenMode_PrintBlank = 2;
        private const int EvenMode_RepeatLastImage = 3;

        /// <summary>
        /// Auto is replaced in the constructor, so printSystem is never Auto afterwards, and New is
        /// only reached when set explicitly.
        /// </summary>
        private const int PrintSystem_Auto = 0;
        private const int PrintSystem_WindowsPrinter = 1;
        private const int PrintSystem_Kodak = 2;
        private const int PrintSystem_New = 3;

        /// <summary>
        /// Takes printer, paper and up to two file names as ANSI strings; fileName2 is empty when
        /// only one image is pending.
        /// </summary>
        [DllImport("ImagePrinter.dll", EntryPoint = "PrintImages", CharSet = CharSet.Ansi)]
        static extern bool PrintImages(StringBuilder printerName, StringBuilder paperName, StringBuilder fileName1, StringBuilder fileName2);
        
        private string printerName = null;
        private bool flipHorizontal = false;
        private bool flipVertical = false;
        private int printSystem = PrintSystem_Auto;

        /// <summary>
        /// Set per order line during the paired export and read by PrintPendingImages; the
        /// constructor leaves it null.
        /// </summary>
        private string paperName = null;
        /// <summary>
        /// Holds one landscape flag per image, enqueued before printing and dequeued once per page
        /// by pDoc_QueryPageSettings.
        /// </summary>
        private Queue queue = new Queue();

        public WindowsPrinterOutputProfile(string name, Hashtable customProperties) : base(name, customProperties)
        {
            printerName = DictionaryHelper.GetString(customProperties, "PrinterName", string.Empty);
            flipHorizontal = DictionaryHelper.GetBoolean(customProperties, "FlipHorizontal", false);
            flipVertical = DictionaryHelper.GetBoolean(customProperties, "FlipVertical", false);
            printSystem = DictionaryHelper.GetInteger(customProperties, "PrintSystem", PrintSystem_Auto);
            if (printSystem == PrintSystem_Auto) {
                printSystem = GetPrintSystemByPrinterName(printerName);
            }
        }

        /// <summary>
        /// Matches case-insensitively: a name containing "kodak" or starting with "ds" or "cx"
        /// gives PrintSystem_Kodak. For example, "DS Test" lowers to "ds test" and matches, while
        /// an empty name falls through to PrintSystem_WindowsPrinter.
        /// </summary>
        private int GetPrintSystemByPrinterName(string printerName)
        {
            printerName = printerName.ToLower();
            if (printerName.IndexOf("kodak") >= 0) {
                return PrintSystem_Kodak;
            }
            if (printerName.StartsWith("ds")) {
                return PrintSystem_Kodak;
            }
            if (printerName.StartsWith("cx")) {
                return PrintSystem_Kodak;
            }
            return PrintSystem_WindowsPrinter;
        }

        /// <summary>
        /// Builds one product per paper size of the configured printer, using the printer's
        /// measurement DPI as the resolution.
        /// </summary>
        public override ProfileProductInfo[] GetProfileProducts(string path)
        {
            PrinterSettings settings = new PrinterSettings();
            settings.PrinterName = printerName;
            using (Graphics graphics = settings.CreateMeasurementGraphics()) {
                int pdi = Convert.ToInt32(graphics.DpiX);
                int pdj = Convert.ToInt32(graphics.DpiY);
                ArrayList products = new ArrayList();
                foreach (PaperSize size in settings.PaperSizes) {
                    // PaperSize dimensions are hundredths of an inch, so multiplying by 0.254
                    // gives millimetres despite the Pixel names: 400 becomes 101.6, rounded to
                    // 102.
                    int intPixelHeight = Convert.ToInt32(size.Height * 0.254);
                    int intPixelWidth = Convert.ToInt32(size.Width * 0.254);
                    ProfileProductInfo ppi = new ProfileProductInfo(size.PaperName, pdi, pdj, intPixelHeight, intPixelWidth);
                    // The export paths later read this PaperSize value back from each order line's
                    // ProductOutputProfile.
                    ppi.CustomProps.Add("PaperSize", size.PaperName);
                    products.Add(ppi);
                }
                return (ProfileProductInfo[])products.ToArray(typeof(ProfileProductInfo));
            }
        }

        public override int DefaultPrintType()
        {
            return 2;
        }
        
        public override bool RequestEvenImages(Hashtable customProperties)
        {
            // Only EvenMode_RequestEven asks for an even count; the padding modes are handled at
            // print time instead.
            int evenMode = DictionaryHelper.GetInteger(customProperties, "EvenMode", EvenMode_Normal);
            return evenMode == EvenMode_RequestEven;
        }
        
        #region Export Orders

        public override void ExportOrder(XpoSes session, string orderId)
        {
            // PrintSystem_New shares the paired export with PrintSystem_Kodak and differs only
            // inside PrintPendingImages.
            if (printSystem == PrintSystem_Kodak || printSystem == PrintSystem_New) {
                KodakExportOrder(session, orderId, printSystem);
            } else {
                WindowsPrinterExportOrder(session, orderId);
            }
        }

        #region WindowsPrinter
 
        private void WindowsPrinterExportOrder(XpoSes session, string orderId)
        {
            XpoCri cri = new XpoOpe("Oid", orderId);
            Order order = (Order)session.FindObject(typeof(Order), cri);

            ArrayList images = new ArrayList();
            int intPixelHeight = 0;
            int intPixelWidth = 0;
            // This local shadows the field. After the loop it holds the last line's PaperSize, as
            // do the pixel sizes, so the whole order prints on the last line's paper.
            string paperName = "";
            foreach (OrderLine orderline in order.GetOrderLines())
            {
                paperName = DictionaryHelper.GetString(orderline.ProductOutputProfile.CustomProperties, "PaperSize", "");
                int intProductPixelWidth = orderline.Product.PixelWidth;
                int intProductPixelHeight = orderline.Product.PixelHeight;
                intPixelHeight = orderline.Product.PixelHeight;
                intPixelWidth = orderline.Product.PixelWidth;
                // Each copy adds the same OrderLine again, so quantity 3 gives three entries and
                // three separate Prepare calls later.
                for (int i = 1; i <= orderline.Quantity; i++) {
                    images.Add(orderline);
                }
            }

            // A noOfImagesPerJob of 1 makes each image its own print job.
            WindowsPrinter_PrintImages(printerName, paperName, images, intPixelHeight, intPixelWidth, 1);
        }

        private void WindowsPrinter_PrintImages(string printer, string paper, ArrayList images, int height, int width, int noOfImagesPerJob)
        {
            ArrayList buffer = new ArrayList();
            for (int i = 0; i < images.Count; i++) {
                OrderLine orderLine = images[i] as OrderLine;
                // The buffer is flushed before the next image is added once its count is a
                // multiple of noOfImagesPerJob. With 1, image i prints when image i+1 is reached,
                // and the last image prints after the loop.
                if (buffer.Count > 0 && (buffer.Count % noOfImagesPerJob == 0)) {
                    WindowsPrinter_PrintImage(printer, paper, (AtalaImage[])buffer.ToArray(typeof(AtalaImage)));
                    buffer.Clear();
                }

                try {
                    string imagePath = orderLine.Prepare();
                    AtalaImage image = new AtalaImage(imagePath);

                    if (flipHorizontal) {
                        image.Flip(FlipDirection.LeftRight);
                    }
                    if (flipVertical) {
                        image.Flip(FlipDirection.UpDown);
                    }

                    buffer.Add(image);
                } catch { continue; }
            }
            if (buffer.Count > 0) {
                // Stopped is checked only before the final job, so earlier jobs have already
                // printed when the export halts.
                if (this.Stopped) {
                    this.IsExportOrderHalted = true;
                    return;
                }
                WindowsPrinter_PrintImage(printer, paper, (AtalaImage[])buffer.ToArray(typeof(AtalaImage)));
            }
        }

        /// <summary>
        /// Prints the images as one document and disposes every image whether or not printing
        /// succeeds.
        /// </summary>
        private void WindowsPrinter_PrintImage(string printer, string paper, AtalaImage[] images)
        {
            using (ImagePrintDocument printDocument = new ImagePrintDocument()) {
                printDocument.PrinterSettings.PrinterName = printer;
                // StandardPrintController prints without showing the default status dialog.
                printDocument.PrintController = new StandardPrintController();
                printDocument.ScaleMode = PrintScaleMode.FitWithoutMargins;
                printDocument.OriginAtMargins = true; 
                printDocument.Center = true;
                printDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);
                printDocument.QueryPageSettings += new QueryPageSettingsEventHandler(pDoc_QueryPageSettings);
                // The paper name comparison is exact and case-sensitive; if nothing matches, the
                // printer's default paper stays in place.
                foreach (PaperSize tmpPaperSize in printDocument.PrinterSettings.PaperSizes) {
                    if (tmpPaperSize.PaperName == paper) {
                        printDocument.DefaultPageSettings.PaperSize = tmpPaperSize;
                        break;
                    }
                }                

                try {
                    foreach (AtalaImage image in images) {
                        // An image wider than tall is queued as landscape; a square image prints
                        // portrait.
                        queue.Enqueue(image.Height < image.Width);
                    }
                    printDocument.Images = images;
                    printDocument.Print();
                } finally {
                    // Clearing the queue in finally keeps flags left over from a failed print out
                    // of the next document's pages.
                    queue.Clear();
                    foreach (AtalaImage tempImage in images) {
                        tempImage.Dispose();
                    }
                }
            }
        }

        private void pDoc_QueryPageSettings(object sender, QueryPageSettingsEventArgs e)
        {
            // Flags are taken in print order, so page n gets the orientation of image n.
            object landscape = queue.Dequeue();
            bool isLandScape = Convert.ToBoolean(landscape);
            e.PageSettings.Landscape = isLandScape;
        }

        #endregion

        #region Kodak

        /// <summary>
        /// Returns how many images count as printed. For PrintSystem_Kodak, the native call's
        /// boolean result picks either the list count or 0. For other systems, the process is
        /// awaited and the count is returned whatever its exit code. An empty list gives 0.
        /// </summary>
        private int PrintPendingImages(IList imagesToPrint, int printSystem)
        {
            if (imagesToPrint.Count > 0) {
                if (printSystem == PrintSystem_Kodak) {
                    StringBuilder printerName = new StringBuilder(this.printerName);
                    StringBuilder paperName = new StringBuilder(this.paperName);
                    StringBuilder fileName1 = new StringBuilder(Convert.ToString(imagesToPrint[0]));
                    StringBuilder fileName2 = new StringBuilder();
                    // Callers flush at two entries, so fileName2 is filled only for a full pair.
                    if (imagesToPrint.Count == 2) {
                        fileName2 = new StringBuilder(Convert.ToString(imagesToPrint[1]));
                    }
                    bool ok = PrintImages(printerName, paperName, fileName1, fileName2);

                    return (ok) ? imagesToPrint.Count : 0;
                }
                else {
                    ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValnoRa.Printer.exe"));
                    // The arguments are printer, then paper, then one quoted path per image, so a
                    // pair gives four quoted arguments.
                    startInfo.Arguments = string.Format("\"{0}\" \"{1}\"", printerName, paperName);
                    foreach (string image in imagesToPrint) {
                        startInfo.Arguments += " \"" + image + "\"";
                    }
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    // WaitForExit blocks until the process ends, so pairs print one after another.
                    using (Process printProcess = Process.Start(startInfo)) {
                        printProcess.WaitForExit();
                        return imagesToPrint.Count;
                    }
                }
            }
            return 0;
        }
                
        /// <summary>
        /// Writes a 15×15 JPEG to a temp file to partner a final odd image under
        /// EvenMode_PrintBlank; the caller deletes it.
        /// </summary>
        private string CreateBlankImage()
        {
            string fileName = Path.GetTempFileName();
            using (Bitmap bitmap = new Bitmap(15, 15)) {
                bitmap.Save(fileName, ImageFormat.Jpeg);
            }
            return fileName;
        }

        private void KodakExportOrder(XpoSes session, string orderId, int printSystem)
        {
            // new Guid throws FormatException on a malformed id. If no Order comes back, nothing
            // is printed or saved.
            Order order = session.GetObjectByKey(typeof(Order), new Guid(orderId)) as Order;
            if (order != null) {
                int sum = 0;
                int evenMode = EvenMode_Normal;

                IList pendingImages = new ArrayList();
                IList tempImages = new ArrayList();
                try {
                    Refresh();
                    foreach (OrderLine orderLine in order.GetOrderLines()) {
                        try {
                            // paperName and evenMode are overwritten per line, so a pair spanning
                            // two lines prints on the current line's paper, and padding follows
                            // the last line's EvenMode.
                            paperName = DictionaryHelper.GetString(orderLine.ProductOutputProfile.CustomProperties, "PaperSize", string.Empty);
                            evenMode = DictionaryHelper.GetInteger(orderLine.ProductOutputProfile.CustomProperties, "EvenMode", EvenMode_Normal);

                            string imagePath = orderLine.Prepare();
                            // The flipped copy is saved beside the original with an "_changed"
                            // suffix and tracked for deletion. If flipping or saving fails, the
                            // unflipped original path is used.
                            if ((this.flipHorizontal || this.flipVertical)) {
                                AtalaImage image = new AtalaImage(imagePath);
                                try {
                                    if (this.flipHorizontal) {
                                        image.Flip(FlipDirection.LeftRight);
                                    }
                                    if (this.flipVertical) {
                                        image.Flip(FlipDirection.UpDown);
                                    }
                                    string tempPath = CommonHelper.AppendSuffixToFileName(imagePath, "_changed");
                                    image.Save(tempPath, new JpegEncoder(Settings.Current.JpegQuality), null);
                                    tempImages.Add(tempPath);
                                    imagePath = tempPath;
                                } catch { } finally {
                                    image.Dispose();
                                    image = null;
                                    CommonHelper.CollectGC();
                                }
                            }

                            // Each copy adds the same path, and every second entry prints the
                            // pair. For example, line A with quantity 3 and line B with quantity 2
                            // print (A,A) and (A,B), leaving B pending.
                            for (int i = 0; i < orderLine.Quantity; i++) {
                                // Stopping returns before the padding step, but the finally block
                                // still deletes temp files and saves the count so far.
                                if (this.Stopped) {
                                    this.IsExportOrderHalted = true;
                                    return;
                                }

                                pendingImages.Add(imagePath);
                                if (pendingImages.Count == 2) {
                                    // The pair is cleared even if printing throws. The exception
                                    // then reaches the per-line catch, skipping that line's
                                    // remaining copies.
                                    try {
                                        sum += PrintPendingImages(pendingImages, printSystem);
                                    } finally {
                                        pendingImages.Clear();
                                    }
                                }
                            }
                        } catch {
                        }
                    }

                    string blankPath = null;
                    // A single leftover is padded only in PrintBlank or RepeatLastImage mode. sum
                    // is lowered first because the padded pair returns 2 for one real image, so
                    // three copies give 2 + (2 − 1) = 3.
                    if (pendingImages.Count == 1) {
                        if (evenMode == EvenMode_PrintBlank) {
                            sum--;
                            blankPath = CreateBlankImage();
                            pendingImages.Add(blankPath);
                        } else if (evenMode == EvenMode_RepeatLastImage) {
                            sum--;
                            pendingImages.Add(pendingImages[0]);
                        }
                    }
                    sum += PrintPendingImages(pendingImages, printSystem);
                    if (blankPath != null) {
                        CommonHelper.ForceDeleteFile(blankPath);
                    }
                } finally {
                    foreach (string tempFile in tempImages) {
                        CommonHelper.ForceDeleteFile(tempFile);
                    }

                    // DonePrints gets the running count even when a stop or an exception ends the
                    // export early.
                    order.DonePrints = sum;
                    order.Save();
                }
            }
        }

        #endregion

        #endregion
    }
}
