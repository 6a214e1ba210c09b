/*
 * Prints an order envelope on an HP DesignJet. For each order line it recomposes every queued page
 * and converts it in place to a JPEG sized to the channel's maximum print area. It tries an
 * external GraphicsMill command first and, if no output file appears, rotates, resizes and crops
 * the image in process. It then finds the configured printer, media source and print mode in the
 * cached HP printer list. Finally it sends one job per order line holding all of that line's page
 * files.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using System.Xml.Linq;
using ValnoRa.Base.Utils;
using System.Windows;
using ValnoRa.Base.Logging;
using SDK_HP;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.HPDesignJet
{
    class HPDesignJetProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob
    {
        #region Ctor

        public HPDesignJetProcessOrderEnvelopeJob(object orderEnvelopeKey)
            : base(orderEnvelopeKey)
        { }

        #endregion

        #region Overridden Methods

        protected override void ProcessOrderEnvelope(OrderEnvelope orderEnvelope)
        {
            // Read once per envelope. The Lazy in HPDesignJetUtils queries the HP API on first use
            // and reuses a successful result.
            var printers = HPDesignJetUtils.Printers.Value;
            HPDesignJetOutputProfile outputProfile = (HPDesignJetOutputProfile)orderEnvelope.OutputProfile;
            foreach (OrderLine orderLine in orderEnvelope.OrderLinesInThisEnvelope)
            {
                OutputProfileChannel outputProfileChannel = orderLine.OutputProfileChannel;
                // The cast expects the line's channel to be the HP channel type; any other type
                // throws InvalidCastException.
                HPDesignJetOutputProfileChannel hpDesignJetChannel = (HPDesignJetOutputProfileChannel)orderLine.OutputProfileChannel;
                // Any paper type other than Glossy selects the matte print mode further down.
                bool isGlossy = orderLine.PaperType == PaperType.Glossy;

                // The same queue is walked twice: once to convert the pages and once to fill the
                // print job.
                var queuePages = orderLine.GetQueueOfPagesToPrint(false);
                foreach (OrderPage orderPage in queuePages)
                {
                    CheckStatus(true);

                    FileInfoEx file = orderPage.ComposedFile;
                    // The old composed file is deleted and the page is recomposed, so conversion
                    // starts from newly composed output.
                    file.SafeDelete();
                    file = orderPage.Compose();

                    // dpiX and dpiY hold pixel sizes: resolution times the maximum size in inches,
                    // rounded to one decimal. Example: 300 dpi and 11.96 inches give 300 * 12.0 =
                    // 3600 pixels.
                    int dpiX = Convert.ToInt32(outputProfileChannel.GetDpiX() * Math.Round(outputProfileChannel.MaxWidthInInches, 1));
                    int dpiY = Convert.ToInt32(outputProfileChannel.GetDpiY() * Math.Round(outputProfileChannel.MaxHeightInInches, 1));

                    // Scoped to one page; it supplies the scratch path for the converter's JPEG
                    // output.
                    using (TemporaryContext temporaryContext = new TemporaryContext())
                    {
                        FileInfoEx outputFile = temporaryContext.GetFile().GetFileWithChangedExtension(".jpg");
                        // The command is passed as XML attributes to the external GraphicsMill
                        // tool. It asks for an ImageFill resize into the pixel box, with
                        // AutoRotate on, the channel's resolution and its JPEG quality.
                        var element = new XElement("Command");
                        element.SetAttributeValue("Input", file.FullName);
                        element.SetAttributeValue("Output", outputFile.FullName);
                        element.SetAttributeValue("Width", dpiX);
                        element.SetAttributeValue("Height", dpiY);
                        element.SetAttributeValue("AutoRotate", true);
                        element.SetAttributeValue("ResizeMode", "ImageFill");
                        element.SetAttributeValue("DpiX", outputProfileChannel.GetDpiX());
                        element.SetAttributeValue("DpiY", outputProfileChannel.GetDpiY());
                        element.SetAttributeValue("Quality", outputProfileChannel.GetJpegQuality());
                        CommonUtils.RunGraphicsMillTool(element);

                        // A missing output file is the only failure signal checked. On success the
                        // JPEG overwrites the composed file, so later steps read the same path.
                        if (outputFile.Exists)
                        {
                            System.IO.File.Copy(outputFile.FullName, file.FullName, true);
                            continue;
                        }
                        else
                        {
                            Logger.Error("RunGraphicsMillTool NON ESEGUITO o ESEGUITO CON ERRORE");
                            using (IImage image = ImagingUtils.OpenImage(file.FullName))
                            {
                                Size outputSize = new Size(dpiX, dpiY);
                                Size imageSize = new Size(image.PixelWidth, image.PixelHeight);
                                // If the target box and the image differ in orientation, the image
                                // is turned 270 degrees and its size is read again before fitting.
                                if (!SizeUtils.HaveSameOrientations(outputSize, imageSize))
                                {
                                    image.Rotate(270);
                                    imageSize = new Size(image.PixelWidth, image.PixelHeight);
                                }

                                // The image is resized to newOuterSize and then cropped from the
                                // top-left corner, so anything beyond newImageSize on the right or
                                // bottom is dropped.
                                Size newImageSize = SizeUtils.GetAdjustedSize(outputSize, imageSize);
                                Size newOuterSize = SizeUtils.GetOuterSize(imageSize, newImageSize);

                                image.Resize(newOuterSize);
                                image.Crop(0, 0, (int)newImageSize.Width, (int)newImageSize.Height);
                                // The HP channel is the same object as outputProfileChannel, so
                                // the resolution matches the one used for sizing.
                                image.SetResolution(hpDesignJetChannel.GetDpiX(), hpDesignJetChannel.GetDpiY());

                                image.Save(file.FullName, ImageFileFormat.Jpeg, outputProfileChannel.GetJpegQuality());
                            }
                        }
                    }
                }


                // Matching ignores case. First throws InvalidOperationException when no printer,
                // source or mode matches. The glossy or matte mode id is chosen by the line's
                // paper type.
                SDK_HP.HpApi.PrinterInfo printer = printers.First(x => string.Equals(x.Name, outputProfile.PrinterName, StringComparison.OrdinalIgnoreCase));
                var source = printer.Sources.First(x => string.Equals(x.Id, outputProfile.MediaSource, StringComparison.OrdinalIgnoreCase));
                var mode = printer.Modes.First(x => string.Equals(x.Id, isGlossy ? outputProfile.GlossyPrintMode : outputProfile.MattePrintMode, StringComparison.OrdinalIgnoreCase));
                // Each order line becomes one HP job with a new GUID id. The job goes to the
                // Windows printer name, while the printer info comes from the HP printer name.
                var job = new HpApi.Job { Id = Guid.NewGuid().ToString(), PrinterName = outputProfile.WindowsPrinter, MediaSource = source, PrintMode = mode, PrinterInfo = printer };

                // Compose is called again to get each page's file path for the job.
                foreach (OrderPage orderPage in queuePages)
                {
                    FileInfoEx file = orderPage.Compose();
                    job.Images.Add(file.FullName);
                }

                // A new HpApi instance sends each order line's job.
                HpApi api = new HpApi();
                api.Print(job);
            }
        }

        #endregion
    }
}
