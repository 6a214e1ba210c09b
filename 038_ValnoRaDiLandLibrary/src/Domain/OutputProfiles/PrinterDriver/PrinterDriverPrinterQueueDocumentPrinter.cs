/*
 * Sends a queued document's unprinted pages to a printer driver, then writes the driver's result
 * back onto each page. PrintDocument picks the driver format once per document. With AcceptFit,
 * that format comes from the target printer's available formats, read under the driver's
 * SyncObject. It then builds one PrinterDriverJob per page with a deferred ComposeImage callback,
 * may disable the ICM method, calls Print, and maps each job status onto the page's Printed and
 * PrinterDriverPrinted flags. ComposeImage renders or composes the page, may resize it for a
 * fitted variable format, and color-corrects it through ApplyColorProfile and
 * GetColorProfileToUse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Logging;
using ValnoRa.Base;
using ValnoRa.DiLand.Interfaces;
using System.Windows.Media;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using System.Windows;
using ValnoRa.DiLand.Library.PrinterDrivers.FujiDE100;
using ValnoRa.DiLand.Interfaces.Simulators;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver
{
    internal class PrinterDriverPrinterQueueDocumentPrinter : PrinterQueueDocumentPrinter
    {
        public override void PrintDocument(PrinterQueueDocument document, Action checkStatus, ref bool printed)
        {
            var logger = LogManager.GetLogger(this);

            // Only pages not yet confirmed as printed are sent, in Position order; if there are
            // none, the call returns without touching the document.
            var pages = document.Pages.Where(x => !x.IsReallyPrinted).OrderBy(x => x.Position).ToList();
            if (pages.Count == 0) { Logger.Info("Nessuna stampa da effettuare => prossima stampante"); return; }

            var orderLine = document.OrderLine;

            var channel = (PrinterDriverOutputProfileChannel)orderLine.OutputProfileChannel;
            var outputProfile = (PrinterDriverOutputProfile)channel.OutputProfile;

            var pd = outputProfile.GetPrinterDriver();

            PrinterDriverFormat formatToUse = null;
            // The format is resolved once and stored on the document, so a later call for the same
            // document skips this block.
            if (!StringUtils.HasContent(document.PrinterDriverFormat))
            {
                var acceptFit = outputProfile.AcceptFit;
                // With AcceptFit, the printer whose id equals the document's serial number is
                // asked for a format that matches the channel's format, width range and paper
                // type.
                if (acceptFit == true)
                {
                    lock (pd.SyncObject)
                    {
                        var printer = pd.GetPrinterById(document.SerialNumber);
                        // If that printer is not found, the document format stays empty and the
                        // jobs below are built with an empty FormatId.
                        if (printer != null)
                        {
                            formatToUse = printer.FindAvailableFormat(
                                channel.Format,
                                (int)channel.MinWidthInMm,
                                (int)channel.MaxWidthInMm,
                                orderLine.PaperType.ConvertToPrinterDriverPaperType(),
                                acceptFit
                            );

                            if (formatToUse == null)
                            {
                                // No matching format means nothing is sent on this call; the
                                // document still has no format, so the next call tries the lookup
                                // again.
                                return;
                            }

                            document.PrinterDriverFormat = formatToUse.Id;

                            logger.Info(channel.Format + " - " + formatToUse.Id);
                        }
                    }
                }
                else
                {
                    // Without AcceptFit, the channel's format is used as it is.
                    document.PrinterDriverFormat = channel.Format;
                }
            }


            var jobs = new List<PrinterDriverJob>();
            // Links each job to its page, so the statuses set by the driver during Print can be
            // written back onto the right page.
            var mapJobPage = new Dictionary<PrinterDriverJob, PrinterQueueDocumentPage>();
            foreach (var page in pages)
            {
                var format = document.PrinterDriverFormat;
                // When the driver keeps every order line in one document, each page uses its own
                // order line's channel format instead of the document's format.
                if (pd.CreateSinglePrinterQueueDocument)
                {
                    var singleChannel = (PrinterDriverOutputProfileChannel)page.OrderPage.OrderLine.OutputProfileChannel;
                    format = singleChannel.Format;
                }

                // The product's partial matte paper type overrides the order's, unless the
                // product's setting is Disabled.
                var singlePartialMattePaperType = orderLine.Order.PartialMattePaperType;
                if (orderLine.Product.PartialMattePaperType != PartialMattePaperType.Disabled)
                {
                    singlePartialMattePaperType = orderLine.Product.PartialMattePaperType.ConvertPartialMattePaperTypeToPaperType();
                }

                var singlePartialMatteImage = (string)null;
                // An overlay image is attached only when a partial matte paper type is set, the
                // product prints with partial matte and the channel supports it. The overlay file
                // is chosen from the width and height of the page's image.
                if (singlePartialMattePaperType != PaperType.Undefined && orderLine.Product.PrintsUsingPartialMatte && channel.SupportsPartialMatte)
                {
                    var partialMatteFilename = channel.GetPartialMatteFileByOrientation(
                        page.OrderPage.GetSingleOrderLineImageInThisPage().Width,
                        page.OrderPage.GetSingleOrderLineImageInThisPage().Height
                    );

                    if (StringUtils.HasContent(partialMatteFilename))
                    {
                        singlePartialMatteImage = DiLandRepository.Current.ImagesDirectory.GetChildFile(partialMatteFilename).FullName;
                    }
                }

                // Copied into a local so the ComposeImage closure keeps the page of this
                // iteration.
                var thisPage = page;

                if (!page.IsReallyPrinted)
                {
                    // A page already marked Printed is resubmitted with status Printing, and any
                    // other page starts as Unknown. The update loop reads whatever Status the
                    // driver leaves on the job.
                    var status = PrinterDriverJobStatus.Unknown;
                    if (page.Printed) { status = PrinterDriverJobStatus.Printing; }

                    // JobId is the id stored on the page when the page was created, so the same
                    // page is always submitted under the same job id.
                    var job = new PrinterDriverJob
                    {
                        PrinterId = document.SerialNumber,
                        FormatId = format,
                        JobId = page.PrinterDriverJobId,
                        OrderId = document.GlobalUniqueId.ToString(),
                        PaperType = document.PaperType.ConvertToPrinterDriverPaperType(),
                        PartialMattePaperType = singlePartialMattePaperType.ConvertToPrinterDriverPaperType(),
                        Status = status,
                        Tag = page.PrinterDriverTag,
                        Priority = document.Priority,
                        IsFront = page.IsFront,
                        IsDuplex = page.IsDuplex,
                        DuplexPrintPairId = page.DuplexPrintPairId,
                        OnLongEdge = orderLine.Product.GetDuplexPrintingFlipMode(orderLine) == DuplexPrintingFlipMode.OnLongEdge,
                        HasCustomColorProfile = GetColorProfileToUse(orderLine, document.SerialNumber) != null,
                        UseHighQuality = outputProfile.UseHighQuality,
                        MitsubishiCPUSBXPMPrintFinish = outputProfile.MitsubishiCPUSBXPMPrintFinish.ToString(),
                        PartialMatteImage = singlePartialMatteImage,
                    };

                    // The driver calls this when it needs the image; the callback returns the path
                    // of the file to print.
                    job.ComposeImage = () =>
                    {
                        // A page with a special layout, such as a separator sheet, is XAML. It is
                        // rendered at 384x288 units to a temporary JPEG at 254 dpi with quality
                        // 90.
                        if (StringUtils.HasContent(thisPage.SpecialLayout))
                        {
                            var tmp = DiLandRepository.Current.GetTempFile();
                            var element = XamlUtils.ConvertStringToObject<FrameworkElement>(thisPage.SpecialLayout);
                            element.Width = 384;
                            element.Height = 288;
                            element.SaveToFile(254, 254, tmp.FullName, 90);
                            return tmp.FullName;
                        }
                        else
                        {
                            var composedFile = thisPage.OrderPage.Compose();
                            // An existing .corrected file is returned at once, so resizing and
                            // color correction run only once per composed file.
                            var correctedFile = composedFile.GetFileWithChangedExtension(".corrected");
                            if (correctedFile.Exists) { return correctedFile.FullName; }
                            // The copy is made before the corrections, so a path is returned even
                            // when a correction throws; such errors are only logged.
                            composedFile.CopyThroughtTo(correctedFile.FullName);
                            try
                            {
                                if (
                                    pd is FujiDE100PrinterDriver
                                    || pd is SimulatorPrinterDriver
                                )
                                {
                                    // Resizing happens only for the Fuji DE100 and simulator
                                    // drivers, and only when fitting chose a variable format that
                                    // differs from the channel's format.
                                    if (outputProfile.AcceptFit == true && formatToUse != null && channel.Format != formatToUse.Id && formatToUse.IsVariable)
                                    {
                                        var imageSize = ImagingUtils.GetImageSizeInPixel(composedFile.FullName);
                                        // The format height is converted from mm to cm and then to
                                        // pixels at the channel's vertical dpi. For example, 152
                                        // mm at 300 dpi gives 15.2 / 2.54 * 300, which is about
                                        // 1795 px.
                                        var heightInPixel = (int)MeasureUtils.ConvertCmToPixel(formatToUse.HeightInMm / 10d, channel.GetDpiY());
                                        var minWidthInPixel = MeasureUtils.ConvertCmToPixel(formatToUse.MinWidthInMm / 10d, channel.GetDpiY());
                                        var maxWidthInPixel = MeasureUtils.ConvertCmToPixel(formatToUse.MaxWidthInMm / 10d, channel.GetDpiY());

                                        // The image is normalised so that width is its short side
                                        // and height is its long side, whatever its orientation.
                                        var width = (int)Math.Min(imageSize.Width, imageSize.Height);
                                        var height = (int)Math.Max(imageSize.Width, imageSize.Height);
                                        var finalWidth = 0;
                                        var finalHeight = 0;

                                        var autoAdjustOrientation = false;
                                        // If the long side is below the format height, the target
                                        // keeps the short side and raises the long side to the
                                        // format height. Otherwise, if the short side is below it,
                                        // the target uses the long side as width. For example, a
                                        // 1200x1800 image with a 1795 px format height gives an
                                        // 1800x1795 target. When both sides reach the format
                                        // height, finalWidth stays 0 and no resize happens.
                                        if (height < heightInPixel)
                                        {
                                            finalHeight = heightInPixel;
                                            finalWidth = width;
                                            autoAdjustOrientation = true;
                                        }
                                        else if (width < heightInPixel)
                                        {
                                            finalHeight = heightInPixel;
                                            finalWidth = height;
                                            autoAdjustOrientation = false;
                                        }

                                        // In the 1800x1795 example, adjustOrientation is false and
                                        // autoAdjustOrientation is false, so AdjustOrientation is
                                        // set to true.
                                        var adjustOrientation = finalHeight > finalWidth;
                                        if (finalWidth > 0)
                                        {
                                            // Overwrites the corrected file with a JPEG at quality
                                            // 92 and the channel's dpi, zoomed and cut to fill the
                                            // target size.
                                            new ImagePreparer(composedFile.FullName)
                                            {
                                                DestinationSize = new Size(finalWidth, finalHeight),
                                                AdjustOrientation = adjustOrientation == autoAdjustOrientation,
                                                Stretch = ImagePreparerStretch.ZoomOutCut
                                            }.PrepareToFile(
                                                correctedFile.FullName,
                                                channel.GetDpiX(),
                                                channel.GetDpiY(),
                                                92,
                                                ImageFileFormat.Jpeg
                                            );

                                            // Keeps a .test copy of the resized image next to the
                                            // corrected file.
                                            correctedFile.CopyThroughtTo(correctedFile.GetFileWithChangedExtension(".test").FullName);
                                        }
                                    }
                                }
                                // Color correction is applied to every corrected file, resized or
                                // not.
                                ApplyColorProfile(correctedFile, orderLine, document.SerialNumber);
                            }
                            catch (Exception e)
                            {
                                logger.Error("ComposeImage", e);
                            }
                            return correctedFile.FullName;
                        }
                    };

                    mapJobPage.Add(job, page);
                    jobs.Add(job);
                }
            }

            // check
            if (HasToDisableICMMethod(orderLine, document.SerialNumber))
            {
                // Depends only on the output profile's DisableICMMethod flag and runs before the
                // jobs are sent.
                pd.DisableICMMethod();
            }

            // print
            pd.Print(jobs);
            logger.Info("### Print");

            // update
            foreach (var job in jobs)
            {
                var page = mapJobPage[job];

                page.PrinterDriverTag = job.Tag;

                // The shared registry is locked while it is read; a job id listed there forces the
                // job to Completed, whatever status the driver returned.
                lock (PrinterDriverRegistry.PrinterDriverPrintedJobs)
                {
                    if (PrinterDriverRegistry.PrinterDriverPrintedJobs.Contains(job.JobId))
                    {
                        job.Status = PrinterDriverJobStatus.Completed;
                    }
                }

                var oldPrinted = page.Printed;
                var oldPrinterDriverPrinted = page.PrinterDriverPrinted;
                
                // Unknown clears both flags, so the page is sent again on the next call. Printing
                // sets only Printed, and Completed sets both flags. Any other status leaves the
                // flags unchanged.
                if (job.Status == PrinterDriverJobStatus.Unknown)
                {
                    page.Printed = false;
                    page.PrinterDriverPrinted = false;
                }
                else if (job.Status == PrinterDriverJobStatus.Printing)
                {
                    page.Printed = true;
                    page.PrinterDriverPrinted = false;
                }
                else if (job.Status == PrinterDriverJobStatus.Completed)
                {
                    page.Printed = true;
                    page.PrinterDriverPrinted = true;
                }

                logger.Info("Job", LogParams.Add("JobId", job.JobId).And("Status", job.Status));

                // The ref flag is only ever set to true here, so it reports whether any page's
                // flags changed during this call.
                if (page.Printed != oldPrinted || page.PrinterDriverPrinted != oldPrinterDriverPrinted)
                {
                    printed = true;
                }
            }
        }

        /// <summary>
        /// First converts the file from the output profile's source color context to the chosen ICC
        /// profile, if one exists, and saves it at the channel's JPEG quality. It then applies
        /// image commands and saves the file again. The commands come from the active printer color
        /// correction if there is one, otherwise from the output profile's defaults.
        /// </summary>
        private void ApplyColorProfile(FileInfoEx file, OrderLine orderLine, string printerSerialNumber)
        {
            var channel = (PrinterDriverOutputProfileChannel)orderLine.OutputProfileChannel;
            var outputProfile = (PrinterDriverOutputProfile)channel.OutputProfile;

            var repository = PrinterColorCorrection
                .GetOrNullBy(channel.Session, typeof(PrinterDriverOutputProfile).Name, printerSerialNumber, orderLine.PaperType, false);
            if (repository != null)
            {
                // A correction whose Apply flag is off is treated as absent.
                if (!repository.Apply) { repository = null; }
            }

            var colorProfile = GetColorProfileToUse(orderLine, printerSerialNumber);
            if (colorProfile != null && colorProfile.Exists)
            {
                var destinationColorContext = new Uri(colorProfile.FullName, UriKind.Absolute);
                var sourceColorContext = outputProfile.GetSourceColorContextUri();
                ImagingUtils.ApplyColorProfile(file.FullName, sourceColorContext, destinationColorContext, channel.GetJpegQuality());
            }

            ICollection<ImageCommand> commands = outputProfile.GetDefaultImageCommands();

            if (repository != null)
            {
                commands = repository.GetDefaultImageCommands();
            }

            // A null or empty command list leaves the file as the profile step left it.
            if (commands != null && commands.Count > 0)
            {
                using (var image = ImagingUtils.OpenImage(file.FullName))
                {
                    image.ApplyCommands(commands);
                    image.Save(file.FullName, ImageFileFormat.Jpeg, channel.GetJpegQuality());
                }
            }
        }

        /// <summary>
        /// Looks for a profile in this order: the active correction's profile, the output profile's
        /// ColorProfile, then the driver's default profile from the ColorProfiles resources. The
        /// result is returned only if the file exists, otherwise null. A null result also sets
        /// HasCustomColorProfile to false on each job.
        /// </summary>
        private FileInfoEx GetColorProfileToUse(OrderLine orderLine, string printerSerialNumber)
        {
            var channel = (PrinterDriverOutputProfileChannel)orderLine.OutputProfileChannel;
            var outputProfile = (PrinterDriverOutputProfile)channel.OutputProfile;

            var c = PrinterColorCorrection
                .GetOrNullBy(channel.Session, typeof(PrinterDriverOutputProfile).Name, printerSerialNumber, orderLine.PaperType, false);
            if (c != null)
            {
                if (!c.Apply) { c = null; }
            }

            FileInfoEx colorProfile = null;

            if (c != null && c.ColorProfile != null)
            {
                colorProfile = DiLandRepository.Current.ColorProfilesDirectory.GetChildFile(c.ColorProfile);
            }

            // If the correction supplied a file name, colorProfile is already set here, so the
            // fallbacks are skipped even when that file does not exist; the method then returns
            // null.
            if (colorProfile == null && !string.IsNullOrEmpty(outputProfile.ColorProfile))
            {
                colorProfile = DiLandRepository.Current.ColorProfilesDirectory.GetChildFile(outputProfile.ColorProfile);
            }

            if (colorProfile == null)
            {
                var printerDriver = outputProfile.GetPrinterDriver();
                var pdColorProfile = printerDriver.GetDefaultColorProfileName();
                if (pdColorProfile != null)
                {
                    var tmpFile = ResourceProviderUtils.GetFile(
                        string.Format("ColorProfiles/{0}", pdColorProfile)
                    );
                    if (!string.IsNullOrEmpty(tmpFile))
                    {
                        colorProfile = new FileInfoEx(tmpFile);
                    }
                }
            }


            if (colorProfile != null && colorProfile.Exists)
            {
                return colorProfile;
            }
            return null;
        }

        /// <summary>
        /// The answer comes only from the output profile's DisableICMMethod flag.
        /// </summary>
        private bool HasToDisableICMMethod(OrderLine orderLine, string printerSerialNumber)
        {
            var channel = (PrinterDriverOutputProfileChannel)orderLine.OutputProfileChannel;
            var outputProfile = (PrinterDriverOutputProfile)channel.OutputProfile;
            return outputProfile.DisableICMMethod;
        }
    }
}
