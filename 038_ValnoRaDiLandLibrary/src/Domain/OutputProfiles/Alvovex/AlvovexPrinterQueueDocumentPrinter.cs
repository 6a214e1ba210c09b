/*
 * Prints each page of a queue document that is not yet really printed, in Position order, and then
 * cuts it with the Alvovex cutter. For every page it composes the image and builds a new completed
 * order holding a copy of that image on the linked channel. It commits and processes that order,
 * then polls its dry lab status. Once the status reads Completed, it drives the native cutter:
 * configure it, load the image, find or reuse a contour file, and print the contour. All domain
 * objects share the page's UnitOfWork, and the printed flag ends up holding the outcome of the
 * last page handled.
 */
using System;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;
using System.Threading;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using System.Windows;
using System.Windows.Interop;
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex {

    internal class AlvovexPrinterQueueDocumentPrinter : PrinterQueueDocumentPrinter {

        public override void PrintDocument(PrinterQueueDocument document, Action checkStatus, ref bool printed) {
            // With no pages left to print the method returns early and leaves printed as the
            // caller passed it.
            var pages = document.Pages.Where(x => x.IsReallyPrinted == false).OrderBy(x => x.Position).ToList();
            if (pages.Count == 0) {
                Logger.Info("Nessuna stampa da effettuare => prossima stampante");
                return;
            }

            foreach (var printerQueueDocumentPage in pages) {
                var page = printerQueueDocumentPage.OrderPage;
                var ol = page.OrderLine;
                // Both casts throw InvalidCastException if the order line's channel or its profile
                // is not an Alvovex type.
                var outputChannel = (AlvovexOutputProfileChannel)ol.OutputProfileChannel;
                var outputProfile = (AlvovexOutputProfile)outputChannel.OutputProfile;

                var settings = Settings.GetSettings(printerQueueDocumentPage.UnitOfWork);
                // The page is printed through a separate order created in the same unit of work as
                // the queue page, so the commits below store it together with the page's changes.
                var newOrder = new Order(printerQueueDocumentPage.UnitOfWork) {
                    EndUserName = ol.Order.EndUserName,
                    Date = DateTime.Now,
                    PriceList = settings.DefaultPriceList,
                    Status = OrderStatus.Completed,
                    Number = DomainHelper.GenerateNewOrderNumber(),
                    MediaInput = ol.Order.MediaInput
                };

                var imageToPrint = page.Compose();
                // Only the copy in the new order's images directory is sent to print; the composed
                // original stays in place and is the file later loaded for the cutter.
                var imageToPrintDestination = newOrder.FullImagesDirectory.GetUniqueChildFile(imageToPrint.Name);
                imageToPrint.CopyThroughtTo(imageToPrintDestination.FullName);

                var product = ol.Product;
                var productOutputChannel = outputChannel;
                var linkedOutputChannel = productOutputChannel.LinkedOutputProfileChannel;

                if (productOutputChannel.FlipImage) {
                    // Rotates the copy in place and writes it back as JPEG to the same path, so
                    // only the printed image is turned; the cutter still loads the unrotated
                    // original.
                    ImagingUtils.Magick(imageToPrintDestination.FullName, "jpg:" + imageToPrintDestination.FullName, new List<string> { "-rotate 180" });
                }

                var newOrderLine = new OrderLine(printerQueueDocumentPage.UnitOfWork) {
                    Product = settings.GeneralPrintProduct,
                    OriginalOrderNumber = newOrder.Number,
                    PaperType = ol.PaperType,
                    OutputProfileChannel = linkedOutputChannel,
                    Position = DomainHelper.GetNewOrderLinePriority()
                };
                newOrder.Lines.Add(newOrderLine);

                // The size is read from the original; a 180-degree turn keeps width and height the
                // same anyway.
                var imageSize = ImagingUtils.GetImageSizeInPixel(imageToPrint.FullName);
                var newOrderLineImage = new OrderImageOrderLineImage(printerQueueDocumentPage.UnitOfWork) {
                    OriginalFileName = imageToPrint.Name,
                    Quantity = 1,
                    FileName = imageToPrintDestination.Name,
                    Width = (int)imageSize.Width,
                    Height = (int)imageSize.Height,
                    ApplyCrop = false,
                    CropX = 0,
                    CropY = 0,
                    CropWidth = 0,
                    CropHeight = 0,
                    IsDefaultCropChanged = true,
                    FlexyImageRefId = Guid.NewGuid().ToString(),
                    Angle = 0,
                    ProductFrame = null,
                    Position = 0
                };
                newOrderLine.Images.Add(newOrderLineImage);


                if (newOrder != null && newOrder.Lines.Count > 0) {
                    // The first commit stores the new order and its line before Process runs; the
                    // second stores what Process changed.
                    printerQueueDocumentPage.UnitOfWork.CommitChanges();
                    newOrder.Process();
                    printerQueueDocumentPage.UnitOfWork.CommitChanges();

                    // The check runs before the increment, so the body runs for tries 0 through
                    // 100 (101 passes) with a one-second sleep after each pass, which caps the
                    // wait at roughly 101 seconds plus refresh time.
                    int tries = 0;
                    bool readyToPrint = false;
                    while (true) {
                        if (tries++ > 100) {
                            break;
                        }

                        using (var workingSession = new UnitOfWork()) {
                            DomainHelper.FindByReplicationId<Order>(workingSession, newOrder.ReplicationId.ToString());
                            // RefreshDryLabStatus(true) updates newOrder.DryLabStatus, and that
                            // value alone decides whether the loop exits as ready.
                            newOrder.RefreshDryLabStatus(true);

                            Logger.Info("DryLabStatus", LogParams.Add("Order", newOrder.NumberOrEnvelope).And("Status", newOrder.DryLabStatus));

                            if (newOrder.DryLabStatus == OrderDryLabStatus.Completed) {
                                readyToPrint = true;
                                break;
                            }
                        }

                        Thread.Sleep(1000);
                    }

                    if (readyToPrint) {
                        // Offsets and scales are multiplied by ten and truncated to integers; for
                        // example, an offset of 1.25 becomes 12.
                        var cutter = (ALVOVEX_CUTTER)outputProfile.CutterType;

                        var cutterConfig = new ALVOVEX_CONFIG_CUTTER() {
                            offset_x = (int)Math.Truncate(outputProfile.CutterOffsetX * 10),
                            offset_y = (int)Math.Truncate(outputProfile.CutterOffsetY * 10),
                            scale_x = (int)Math.Truncate(outputProfile.CutterScaleX * 10),
                            scale_y = (int)Math.Truncate(outputProfile.CutterScaleY * 10)
                        };

                        // The native printer value is chosen from the linked channel's Name.
                        ALVOVEX_PRINTER alvovexPrinter = AlvovexNativeMethods.GetPrinterFromFormat(linkedOutputChannel.Name);

                        bool isSizeHorizontal = SizeUtils.IsSizeHorizontal(imageSize);
                        // A horizontal pixel size gives landscape, and anything else gives
                        // portrait.
                        ALVOVEX_ORIENTATION orientation = isSizeHorizontal ? ALVOVEX_ORIENTATION.ALVOVEX_ORIENTATION_LANDSCAPE : ALVOVEX_ORIENTATION.ALVOVEX_ORIENTATION_PORTRAIT;

                        IntPtr alvovexHandle;
                        ALVOVEX_RESULT setCutterConfigResult;
                        ALVOVEX_RESULT loadImageResult;

                        // The cutter config call takes the cutter value rather than a handle; it
                        // is made between a first handle, which is then deleted, and the second
                        // handle that is used for the rest of the steps.
                        alvovexHandle = AlvovexNativeMethods.AlvovexNew(orientation, alvovexPrinter, cutter);
                        setCutterConfigResult = AlvovexNativeMethods.AlvovexSetCutterConfig(ref cutterConfig, cutter);
                        AlvovexNativeMethods.AlvovexDelete(alvovexHandle);
                        alvovexHandle = AlvovexNativeMethods.AlvovexNew(orientation, alvovexPrinter, cutter);
                        loadImageResult = AlvovexNativeMethods.AlvovexLoadImage(alvovexHandle, imageToPrint.FullName);

                        // The contour file is keyed by the page Oid in the source order's
                        // directory and is generated only when missing, so later runs reuse it and
                        // ignore later changes to the page's cut settings.
                        FileInfoEx contourFile = ol.Order.Directory.GetChildFile(String.Format("Alvovex_{0}.txt", page.Oid));
                        if (contourFile.Exists == false) {
                            var option = new ALVOVEX_CONTOUR_OPTION() {
                                b_hole = page.AlvovexCutHole,
                                b_inverse = page.AlvovexCutInverse,
                                b_extention = page.AlvovexCutExtention,
                                b_optimization = page.AlvovexCutOptimization,
                                threshold = (int)Math.Truncate(page.AlvovexCutThreshold) * 255 / 100,
                                space = (int)Math.Truncate(page.AlvovexCutSpace * 10) * 300 / 254,
                                min_size = (int)Math.Truncate(page.AlvovexCutMinSize * 10) * 300 / 254
                            };

                            var findContourResult = AlvovexNativeMethods.AlvovexFindContour(alvovexHandle, ref option);
                            var saveContourResult = AlvovexNativeMethods.AlvovexSaveContour(alvovexHandle, contourFile.FullName);

                            Logger.Info("GeneratingContourFile", LogParams.Add("LoadImageResult", loadImageResult).And("FindContourResult", findContourResult).And("SaveContourResult", saveContourResult));
                        }

                        // Loads the contour from the file whether it was just written or already
                        // existed.
                        var loadContourResult = AlvovexNativeMethods.AlvovexLoadContour(alvovexHandle, contourFile.FullName);
                        AlvovexNativeMethods.AlvovexDraw(alvovexHandle, IntPtr.Zero, ALVOVEX_DRAW_MODE.ALVOVEX_DRAW_MODE_CONTOUR);

                        // Stays ALVOVEX_ERROR_NOT_SET when the 120-second wait runs out before the
                        // cutter call returns.
                        ALVOVEX_RESULT printContourResult = ALVOVEX_RESULT.ALVOVEX_ERROR_NOT_SET;
                        // The background STA thread only posts the call to the application
                        // dispatcher; the contour print, the handle deletion and ev.Set all run
                        // there, using the main window's handle.
                        ManualResetEvent ev = new ManualResetEvent(false);
                        var printThread = new Thread(() => {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                IntPtr h = new WindowInteropHelper(Application.Current.MainWindow).Handle;
                                printContourResult = AlvovexNativeMethods.AlvovexPrintContour(alvovexHandle, h);
                                AlvovexNativeMethods.AlvovexDelete(alvovexHandle);
                                ev.Set();
                            }));
                        });
                        printThread.IsBackground = true;
                        printThread.SetApartmentState(ApartmentState.STA);
                        printThread.Start();

                        // Waits at most 120 seconds; the handle is deleted by the queued call once
                        // it has run.
                        ev.WaitOne(TimeSpan.FromSeconds(120));

                        Logger.Info("AlvovexCutParameters", LogParams.Add("PrintContourResult", printContourResult).And("LinkedOutputProfileChannelName", linkedOutputChannel.Name).And("Orientation", orientation).And("Printer", alvovexPrinter).And("Cutter", cutter).And("SetCutterConfigResult", setCutterConfigResult).And("ContourFile", contourFile.FullName).And("ContourFileExists", contourFile.Exists).And("LoadContourResult", loadContourResult));

                        // The page is marked printed whenever the dry lab completed, whatever
                        // printContourResult holds and even if the wait ran out.
                        printerQueueDocumentPage.Printed = true;
                        printerQueueDocumentPage.PrinterDriverPrinted = true;
                        printed = true;
                    }
                    else {
                        // When polling ran out, the page stays unprinted and the loop goes on to
                        // the next page, which can set printed back to true.
                        printerQueueDocumentPage.Printed = false;
                        printerQueueDocumentPage.PrinterDriverPrinted = false;
                        printed = false;
                    }
                }
            }
        }
    }
}
