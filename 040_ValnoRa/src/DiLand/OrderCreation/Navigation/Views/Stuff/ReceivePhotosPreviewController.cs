/*
 * Watches a directory for incoming photos, shows each new one as a tilted thumbnail that fades in
 * on a WPF panel, and in send-and-print kiosk mode turns them into print orders. Update drives it
 * and is meant to be polled: it first turns .heic, .avif and extensionless files into .jpg files,
 * then picks up unlocked image or .pdf files it has not seen yet. In that mode, new files are
 * either held until CommitSendAndPrint or CancelSendAndPrint, or passed at once to SendAndPrint.
 * SendAndPrint records per-file reference ids and order keys, which RemovePrintedImages reads on
 * later Updates to fade out thumbnails whose prints are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Imaging;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views.Stuff
{
    class ReceivePhotosPreviewController
    {
        #region Private fields

        /// <summary>
        /// Replication ids of orders made by SendAndPrint. They are cleared only once every tracked
        /// order reports Completed.
        /// </summary>
        private readonly HashSet<string> orderKeys = new HashSet<string>();
        /// <summary>
        /// Full paths already shown on the panel, so repeated polls do not add the same file twice.
        /// The list is emptied after the files have been sent or deleted.
        /// </summary>
        private readonly List<string> receivedFiles = new List<string>();
        /// <summary>
        /// Files waiting for CommitSendAndPrint or CancelSendAndPrint when order confirmation is
        /// on.
        /// </summary>
        private readonly List<FileInfoEx> sendAndPrintDelayedProcessFiles = new List<FileInfoEx>();
        /// <summary>
        /// Maps a file name to the FlexyImageRefId of its order image. The key is the bare name,
        /// which matches the thumbnail's Tag because the copy keeps the source name.
        /// </summary>
        private readonly Dictionary<string, string> flexyImageRefByFileName = new Dictionary<string, string>();
        /// <summary>
        /// Maps a file name to the GlobalUniqueId of its order, so RemovePrintedImages can tell
        /// which order a thumbnail belongs to.
        /// </summary>
        private readonly Dictionary<string, string> globalUniqueIdByFileName = new Dictionary<string, string>();

        /// <summary>
        /// Tilt in degrees for the next thumbnail. Its sign flips after each one, so thumbnails
        /// alternate between 12 and -12.
        /// </summary>
        private double angle = 12;

        #endregion

        #region Constructor

        public ReceivePhotosPreviewController(Panel panel, DirectoryInfoEx directoryToMonitor)
        {
            Panel = panel;
            DirectoryToMonitor = directoryToMonitor;
        }

        #endregion

        #region Public properties

        public DirectoryInfoEx DirectoryToMonitor { get; private set; }
        public Panel Panel { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs Update first, so files that arrived since the last poll join the held batch before
        /// it is deleted. Outside send-and-print mode the held list stays empty, and this only
        /// resets the list and the panel.
        /// </summary>
        public void CancelSendAndPrint()
        {
            Update();
            sendAndPrintDelayedProcessFiles.ForEach(x => x.SafeDelete());
            sendAndPrintDelayedProcessFiles.Clear();
            receivedFiles.Clear();
            Panel.Children.Clear();
        }

        /// <summary>
        /// Runs Update first to catch late files, then sends the whole held batch as one order.
        /// Thumbnails stay on the panel so RemovePrintedImages can fade them out later.
        /// </summary>
        public void CommitSendAndPrint()
        {
            Update();
            SendAndPrint(sendAndPrintDelayedProcessFiles);
            receivedFiles.Clear();
            sendAndPrintDelayedProcessFiles.Clear();
        }

        public void Update()
        {
            //
            // Convert known formats to ".jpg"
            //
            foreach (FileInfoEx file in DirectoryToMonitor.GetFiles("*").ToList())
            {
                // The extension is lowercased, so ".HEIC" is converted too.
                bool toConvert = (new string[] {".heic", ".avif"}).Contains(file.Extension.ToLowerInvariant());
                // Files with any other non-empty extension are left for the scan below.
                if (!toConvert && !file.Extension.IsNullOrEmpty())
                    continue;

                // A file to convert or rename that is still being written is left for a later
                // Update, as in the scan below.
                try
                {
                    if (FileUtils.IsFileLocked(file.FullName))
                        continue;
                }
                catch { continue; }

                if (toConvert)
                {
                    // Converts into a .jpg beside the original, for example photo.heic to
                    // photo.jpg, then deletes the original so the scan below sees only the .jpg.
                    FileInfoEx newFile = file.GetFileWithChangedExtension(".jpg");
                    ImagingUtils.Magick(file.FullName, newFile.FullName);
                    file.SafeDelete();
                    continue;
                }

                if (file.Extension.IsNullOrEmpty())
                {
                    // An extensionless file is just renamed. If its content is not a readable
                    // image, the size check below marks it as corrupted.
                    File.Move(file.FullName, file.GetFileWithChangedExtension(".jpg").FullName);
                    continue;
                }
            }

            //
            // Kiosk-Modus erfordert weniger Interaktion
            //
            if (DiLandApp.Core.Settings.KioskMode == KioskMode.SendAndPrint)
            {
                // Runs before new thumbnails are added, so it only weighs thumbnails from earlier
                // polls.
                RemovePrintedImages();
            }

            // Extensions are compared case-insensitively below, so ".JPG" and ".jpg" both match.
            IEnumerable<string> extensions = ImageExtensionHelper.GetExtensions(false, false).Union(new string[] { ".pdf" });
            List<FileInfoEx> files = new List<FileInfoEx>();

            // Scans the directory again, so files made by the conversion above are included.
            foreach (FileInfoEx file in DirectoryToMonitor.GetFiles("*"))
            {
                // Do not add locked files
                try
                {
                    if (FileUtils.IsFileLocked(file.FullName))
                        continue;
                }
                catch { continue; }

                if (extensions.Any(x => string.Equals(x, file.Extension, StringComparison.OrdinalIgnoreCase)) &&
                    !receivedFiles.Contains(file.FullName))
                {
                    receivedFiles.Add(file.FullName);
                    files.Add(file);
                }
            }

            foreach (FileInfoEx file in files)
            {
                try
                {
                    bool isCorruptedImage = false;

                    try
                    {
                        // The size is read only to test whether the file can be decoded. Any
                        // exception flags the file for an extension icon instead of a preview.
                        ImagingUtils.GetImageSizeInPixel(file.FullName);
                    }
                    catch
                    {
                        isCorruptedImage = true;
                    }

                    // Adds the EXIF rotation so the preview shows upright plus the tilt. For
                    // example, a tilt of -12 with an EXIF angle of 90 gives 78.
                    double localAngle = angle;

                    if (ImagingUtils.ContainsJpegHeader(file.FullName))
                    {
                        localAngle += ImagingUtils.GetExifRotationAngle(file.FullName);
                    }
                    
                    // Starts at 0.2 opacity and rotates about its centre. Tag carries the file
                    // name that RemovePrintedImages uses to look it up.
                    Image image = new Image
                    {
                        Width = 160,
                        Height = 160,
                        Stretch = Stretch.Uniform,
                        RenderTransform = new RotateTransform(localAngle),
                        RenderTransformOrigin = new Point(0.5, 0.5),
                        ClipToBounds = false,
                        Opacity = 0.2,
                        Tag = file.Name
                    };

                    if (isCorruptedImage)
                    {
                        // The icon path is built from the extension without its dot, for example
                        // ".pdf" gives Extensions/pdf.png. If no such icon exists, Source stays
                        // null.
                        string ext = file.Extension.Replace(".", String.Empty);
                        FileInfoEx extFile = new FileInfoEx(Path.Combine(DiLandApp.Core.FileSystemEntries.ResourcesDirectory.FullName, "Images", "Media", "Extensions", ext + ".png"));

                        if (extFile.Exists)
                        {
                            image.Source = ImagingUtils.GetBitmapImageOrNull(extFile.FullName);
                        }
                    }
                    else
                    {
                        image.Source = ImagingUtils.OpenResizedBitmapSource(file.FullName, new Size(160, 160));
                    }

                    Panel.Children.Add(image);

                    // Keeps at most 18 thumbnails by removing the oldest ones first.
                    while (Panel.Children.Count > 18)
                        Panel.Children.RemoveAt(0);

                    // Fades in to full opacity over 500 ms, or shows it at once when animations
                    // are off.
                    if (DiLandApp.Core.SystemSettings.SupportsAnimations)
                    {
                        DoubleAnimation da = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(500)));
                        image.BeginAnimation(Image.OpacityProperty, da);
                    }
                    else
                        image.Opacity = 1.0;

                    angle *= -1;
                }
                catch (Exception ex)
                {
                    // A failing file is logged and skipped for display, but it stays in
                    // receivedFiles and in files, so it is still sent below.
                    DiLandApp.Core.Logger.Error(ex);
                }
            }

            // Only the files that are new in this poll are considered.
            if (DiLandApp.Core.Settings.KioskMode == KioskMode.SendAndPrint && files.Count > 0)
            {
                if (DiLandApp.Core.Settings.SendAndPrintWithOrderConfirmation)
                {
                    sendAndPrintDelayedProcessFiles.AddRange(files);
                }
                else
                {
                    // Sends at once. receivedFiles can be cleared because SendAndPrint deletes
                    // each source file.
                    SendAndPrint(files);
                    receivedFiles.Clear();
                }
            }
        }

        #endregion

        #region Private methods

        private void RemovePrintedImages()
        {
            // With an empty panel nothing is checked, and orderKeys are kept for a later poll.
            if (Panel.Children.Count == 0)
                return;

            using (Session session = new Session())
            {
                // Mindestens ein Auftrag nicht fertig?
                bool everythingPrinted = true;

                // everythingPrinted stays true only if every tracked order's refreshed dry-lab
                // status is Completed.
                foreach (string orderKey in orderKeys.ToList())
                {
                    Order order = DomainHelper.FindByReplicationId<Order>(session, orderKey);
                    order.RefreshDryLabStatus(false);
                    everythingPrinted &= (order.DryLabStatus == OrderDryLabStatus.Completed);

                    if (order.DryLabStatus == OrderDryLabStatus.NotFound ||
                        order.DryLabStatus == OrderDryLabStatus.Completed)
                    {
                        ICollection<PrinterQueueDocument> queue = PrinterQueueDocument.GetDocumentsToPrint(session, null);
                        // Collects the image keys of this order's pages still waiting in the
                        // printer queue. These are compared with the FlexyImageRefId values stored
                        // per file.
                        List<string> printingImages = queue.Where(x => x.OrderLine.Order.Oid == order.Oid).SelectMany(x => x.GetPagesToPrint()).Select(x => x.OrderPage.SingleOrderLineImageKeyInThisPage).ToList();

                        // A Completed order, or a NotFound order with pages still queued, removes
                        // its thumbnails whose images are no longer queued. A NotFound order with
                        // nothing queued removes none.
                        if (order.DryLabStatus == OrderDryLabStatus.Completed || printingImages.Count != 0)
                        {
                            foreach (Image image in Panel.Children.OfType<Image>().ToList())
                            {
                                string fileName = image.Tag as string;

                                // Thumbnails without an entry, such as files still awaiting
                                // confirmation, are not touched.
                                if (fileName == null || !globalUniqueIdByFileName.ContainsKey(fileName))
                                    continue;

                                if (globalUniqueIdByFileName[fileName] != order.GlobalUniqueId.ToString() ||
                                    !flexyImageRefByFileName.ContainsKey(fileName))
                                {
                                    continue;
                                }

                                string refId = flexyImageRefByFileName[fileName];

                                if (printingImages.Contains(refId))
                                    continue;

                                if (DiLandApp.Core.SystemSettings.SupportsAnimations)
                                {
                                    DoubleAnimation da = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(500)));
                                    // The thumbnail is removed only after its fade-out ends. Its
                                    // map entries are dropped right away so later passes skip it.
                                    da.Completed += delegate
                                    {
                                        Panel.Children.Remove(image);
                                    };
                                    image.BeginAnimation(Image.OpacityProperty, da);
                                }
                                else
                                {
                                    Panel.Children.Remove(image);
                                }

                                flexyImageRefByFileName.Remove(fileName);
                                globalUniqueIdByFileName.Remove(fileName);
                            }
                        }
                    }
                }

                if (orderKeys.Count > 0)
                {
                    // Once all tracked orders are Completed, the whole panel is cleared, including
                    // thumbnails not tied to any order, and all tracking state is reset.
                    if (everythingPrinted)
                    {
                        Panel.Children.Clear();
                        flexyImageRefByFileName.Clear();
                        globalUniqueIdByFileName.Clear();
                        orderKeys.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one order with a single line holding every file, all in one UnitOfWork. An empty
        /// collection creates nothing.
        /// </summary>
        private void SendAndPrint(ICollection<FileInfoEx> files)
        {
            if (files.Count == 0)
                return;

            AppSettings settings = DiLandApp.Core.Settings;

            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                Settings appSettings = Settings.GetSettings(unitOfWork);
                Order order = new Order(unitOfWork)
                {
                    PriceList = appSettings.DefaultPriceList,
                    Status = OrderStatus.Created,
                    Number = DomainHelper.GenerateNewOrderNumber(),
                    EndUserName = "SendAndPrint",
                    PartialMattePaperType = settings.SendAndPrintModePartialMattePaperType.ConvertPartialMattePaperTypeToPaperType(),
                    Date = DateTime.Now
                };

                order.FullImagesDirectory.Require();

                Product product = DomainHelper.GetProductByKeyAsString(unitOfWork, DiLandApp.Core.Settings.SendAndPrintModeProduct);
                PaperType paperType;

                // The setting is matched to PaperType by its name. If the name does not parse, the
                // product's first paper type is used.
                if (!Enum.TryParse<PaperType>(settings.SendAndPrintModeProductPaperType.ToString(), out paperType))
                    paperType = product.GetPaperTypes().First();

                OrderLine line = new OrderLine(unitOfWork)
                {
                    Product = product,
                    OutputProfileChannel = product.DefaultOutputProfileChannel,
                    PaperType = paperType
                };

                // Default frames for landscape (1500x1000) and portrait (1000x1500). An image
                // whose width is not greater than its height, square included, gets the portrait
                // frame.
                StandardProductFrame hor = product.GetDefaultFrameByOrientation(1500, 1000);
                StandardProductFrame ver = product.GetDefaultFrameByOrientation(1000, 1500);

                int position = 0;

                foreach (FileInfoEx file in files)
                {
                    file.ConvertToRGB();
                    FileInfoEx fileCopy = order.FullImagesDirectory.GetChildFile(file.Name);
                    file.CopyThroughtTo(fileCopy.FullName);

                    // The EXIF rotation is written into the copy's pixels, so the size read below
                    // is the upright one. For example, 4000x3000 with 90 degrees becomes 3000x4000
                    // and gets the portrait frame.
                    if (ImagingUtils.ContainsJpegHeader(fileCopy.FullName))
                    {
                        int imageRotationAngle = ImagingUtils.GetExifRotationAngle(fileCopy.FullName);

                        if ((imageRotationAngle % 360) != 0)
                        {
                            using (IImage img = ImagingUtils.OpenImage(fileCopy.FullName))
                            {
                                img.Rotate(imageRotationAngle);
                                img.SaveWithMetadata(fileCopy.FullName,
                                                     fileCopy.FullName,
                                                     product.DefaultOutputProfileChannel.GetDpiX(),
                                                     product.DefaultOutputProfileChannel.GetDpiY(),
                                                     product.DefaultOutputProfileChannel.GetJpegQuality(),
                                                     true);
                            }
                        }
                    }

                    Size size = ImagingUtils.GetImageSizeInPixel(fileCopy.FullName);
                    // The crop is the product's default crop size fitted inside the full image.
                    Rect cropRect = SizeUtils.GetInnerRect(new Rect(0, 0, size.Width, size.Height), product.GetDefaultCropSize(size), true);

                    // Quantity is at least 1. Positions run 0, 1, 2 in file order. The new GUID
                    // ref id is what the printer queue keys are later matched against.
                    OrderImageOrderLineImage image = new OrderImageOrderLineImage(unitOfWork)
                    {
                        FileName = fileCopy.Name,
                        Quantity = Math.Max(1, settings.SendAndPrintModeQuantity),
                        Position = position++,
                        OriginalFileName = fileCopy.Name,
                        Width = (int)size.Width,
                        Height = (int)size.Height,
                        ApplyCrop = settings.SendAndPrintModeApplyCrop,
                        CropX = (int)cropRect.X,
                        CropY = (int)cropRect.Y,
                        CropWidth = (int)cropRect.Width,
                        CropHeight = (int)cropRect.Height,
                        IsDefaultCropChanged = true,
                        ProductFrame = size.Width > size.Height ? hor : ver,
                        FlexyImageRefId = Guid.NewGuid().ToString()
                    };

                    flexyImageRefByFileName[fileCopy.Name] = image.FlexyImageRefId;
                    globalUniqueIdByFileName[fileCopy.Name] = order.GlobalUniqueId.ToString();

                    line.Images.Add(image);

                    // The source is deleted only after its copy and order image exist.
                    file.SafeDelete();
                }

                order.Lines.Add(line);

                product.CreatePages(line, 1, null, CompositionPreparationMode.Auto);
                order.Process();

                // Commits before waking the order processor and printer queue, so they find the
                // new order.
                unitOfWork.CommitChanges();

                DiLandApp.Core.Server.WakeUpOrderProcessor();
                PrinterQueue.Instance.WakeUp();

                // Tracked so RemovePrintedImages can follow this order's print status.
                orderKeys.Add(order.ReplicationId.ToString());

                if (DiLandApp.Core.Settings.SendAndPrintWithOrderConfirmation)
                {
                    DiLandApp.Core.PrintOrderSummaryReceipt(order);
                }
            }
        }

        #endregion
    }
}
