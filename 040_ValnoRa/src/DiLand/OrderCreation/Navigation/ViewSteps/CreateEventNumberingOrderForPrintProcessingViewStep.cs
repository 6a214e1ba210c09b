/*
 * Builds and saves a separate system order that prints each event photo, when the event contact
 * sheet product has both numbering and photo printing enabled. OnExecute maps event photo ids to
 * original files and creates the new order with one line on the general print product and the
 * product's additional print channel. It adds one full-frame image per photo, with an optional
 * numbering caption, then creates pages and processes the order if the channel is available. All
 * new objects live in one unit of work, committed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using System.IO;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class CreateEventNumberingOrderForPrintProcessingViewStep : ExecuteRelayJobViewStep
    {

        protected override bool Display()
        {
            var orderViewState = this.ViewNavigator.ViewState;

            var product = orderViewState.Product as EventContactSheetProduct;

            return product != null && product.EventNumberingEnabled && product.PrintPhotos;
        }

        protected override void OnExecute()
        {
            var orderViewState = this.ViewNavigator.ViewState;
            var order = orderViewState.Order;

            var product = orderViewState.Product as EventContactSheetProduct;

            if (product != null)
            {
                using (UnitOfWork uow = new UnitOfWork())
                {
                    // The map is keyed by EventPhotoId; Dictionary.Add throws on a repeated id, so
                    // two images sharing an id stop the step before anything is committed.
                    Dictionary<string, FileInfoEx> images = new Dictionary<string, FileInfoEx>();

                    foreach (var image in order.Lines.SelectMany(x => x.GetImages()).OfType<OrderLineImage>())
                    {
                        var orginalFile = image.GetOriginalImageFile();
                        images.Add(image.EventPhotoId, orginalFile);
                    }

                    // Settings and the output channel are loaded through this unit of work, so the
                    // objects assigned to the new order share one session. For the same reason,
                    // the channel is fetched again by its Oid rather than used directly from the
                    // product.
                    var settings = Settings.GetSettings(uow);

                    Product newGenericProduct = settings.GeneralPrintProduct;
                    OutputProfileChannel newOutputProfileChannel = uow.GetObjectByKey<OutputProfileChannel>(product.AdditionalPrintOutputProfileChannel.Oid); 

                    var newOrder = new Order(uow)
                    {
                        PriceList = settings.DefaultPriceList,
                        Status = OrderStatus.Edited,
                        Number = DomainHelper.GenerateNewOrderNumber(),
                        Date = DateTime.Now,
                        EndUserName = order.EndUserName,
                        IsSystem = true,
                    };

                    // The new order's images directory is required before the loop below copies
                    // files into it.
                    newOrder.FullImagesDirectory.Require();

                    // The channel's first paper type is the fallback, and First throws if the
                    // channel lists none. If converting the product's paper type throws, that
                    // fallback is kept.
                    var paperType = newOutputProfileChannel.GetPaperTypes().First();
                    try
                    {
                        paperType = DomainHelper.ConvertProductPaperTypeToPaperType(product.AdditionalPrintProductPaperType);
                    }
                    catch
                    {
                    }

                    var newOrderLine = new OrderLine(uow)
                    {
                        Product = newGenericProduct,
                        OutputProfileChannel = newOutputProfileChannel,
                        PaperType = paperType,
                        PartialMattePaperType = product.AdditionalPrintPartialMattePaperType
                    };


                    foreach (var imgKey in images.Keys)
                    {
                        var eventId = imgKey;
                        var sourceImageFile = images[imgKey];

                        // Each file keeps its name in the new order's directory, so two source
                        // files with the same name map to one target file.
                        sourceImageFile.CopyThroughtTo(newOrder.FullImagesDirectory.GetChildFile(sourceImageFile.Name).FullName);

                        var imagePixelSize = ImagingUtils.GetImageSizeInPixel(sourceImageFile.FullName);
                       
                        // The crop covers the whole image: a 4000 by 3000 picture gives a crop of
                        // 0, 0, 4000, 3000.
                        var rectangle = new Rect(0, 0, imagePixelSize.Width, imagePixelSize.Height);

                        // Each photo is printed once. OriginalFileName swaps the extension for
                        // .jpg, so IMG_7.png gives IMG_7.jpg, and the rotation comes from the
                        // file's EXIF angle.
                        var newImageOrderLine = new OrderImageOrderLineImage(uow)
                        {
                            FileName = sourceImageFile.Name,
                            Quantity = 1,
                            Position = 1,
                            OriginalFileName = Path.ChangeExtension(Path.GetFileNameWithoutExtension(sourceImageFile.FullName), ".jpg"),
                            Width = (int)imagePixelSize.Width,
                            Height = (int)imagePixelSize.Height,
                            ApplyCrop = true,
                            CropX = (int)rectangle.X,
                            CropY = (int)rectangle.Y,
                            CropWidth = (int)rectangle.Width,
                            CropHeight = (int)rectangle.Height,
                            IsDefaultCropChanged = true,
                            PartialMatteHorizontalImage = product.AdditionalPrintPartialMatteHorizontalImage,
                            PartialMatteVerticalImage = product.AdditionalPrintPartialMatteVerticalImage,
                            Angle = ImagingUtils.GetExifRotationAngle(sourceImageFile.FullName),
                        };

                        // Only with numbering enabled does the photo get a caption, built from the
                        // source order's event id and this photo's event id and styled by the
                        // product's caption settings.
                        if (product.PrintPhotosWithNumbering)
                        {
                            newImageOrderLine.CaptionText = product.SolveCaptionText(order.EventId, eventId);
                            newImageOrderLine.CaptionColor = product.PhotoCaptionColor;
                            newImageOrderLine.CaptionBackgroundColor = product.PhotoCaptionBackgroundColor;
                            newImageOrderLine.CaptionBackgroundColorTransparency = product.PhotoCaptionBackgroundColorTransparency;
                            newImageOrderLine.CaptionFont = product.PhotoCaptionFont;
                            newImageOrderLine.CaptionHorizontalAlignment = product.PhotoCaptionHorizontalAlignment;
                            newImageOrderLine.CaptionVerticalAlignment = product.PhotoCaptionVerticalAlignment;
                            newImageOrderLine.CaptionMarginBottomInMm = product.PhotoCaptionMarginBottomInMm;
                            newImageOrderLine.CaptionMarginLeftInMm = product.PhotoCaptionMarginLeftInMm;
                            newImageOrderLine.CaptionMarginRightInMm = product.PhotoCaptionMarginRightInMm;
                            newImageOrderLine.CaptionMarginTopInMm = product.PhotoCaptionMarginTopInMm;
                        }

                        newOrderLine.Images.Add(newImageOrderLine);
                    }


                    newOrder.Lines.Add(newOrderLine);

                    // Pages for the single line are created in automatic mode after the line has
                    // been added to the order.
                    newGenericProduct.CreatePages(newOrderLine, 1, null, Library.Jobs.CompositionPreparationMode.Auto);

                    // When the channel is unavailable the order is not processed, but it is still
                    // committed below.
                    if (newOutputProfileChannel.IsAvailable())
                    {
                        newOrder.Process();
                    }

                    // Nothing is saved before this point; an exception anywhere above leaves the
                    // unit of work uncommitted.
                    uow.CommitChanges();
                }
            }
 
        }
    }
}
