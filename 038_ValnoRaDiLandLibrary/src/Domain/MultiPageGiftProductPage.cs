/*
 * Describes one page of a multi-page gift product as a persistent XPO object, and uses that page's
 * repository images both to build WPF previews and to finish the print file. The mask and overlay
 * images are resolved through DiLandRepository.Current.ImagesDirectory. GetGadgetPreviewElement
 * wraps GetGadget2DPreviewElement, which either hands off to the first order image's product frame
 * or stacks the background, the masked page and the overlay in a Grid; GetPageElement supplies the
 * masked page. GetGiftPositionData and GetFlexyCompositionPreviewData return the same kind of
 * image set as plain data objects instead of elements. PostCompose rewrites the composed order
 * file in place: it rotates it, places it inside the print image's frame, and centres the result
 * on a canvas the size of the output channel.
 */
using System;
using System.Linq;
using ValnoRa.Base;
using System.ServiceModel;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing.Imaging;
using Bitmap = System.Drawing.Bitmap;
using Graphics = System.Drawing.Graphics;
using Rectangle = System.Drawing.Rectangle;

namespace ValnoRa.DiLand.Library.Domain
{
    [CreableType("S_Config_Products_MultiPageGiftProductPage_SingularName")]
    [DomainObject("S_Config_Products_MultiPageGiftPage_SingularName", "", "Page")]
    public class MultiPageGiftProductPage : DomainObject
    {
        public MultiPageGiftProductPage(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Defaults to true for new objects through AfterConstruction. When false,
        /// GetGiftPositionData returns null, and the 2D preview uses Stretch.Fill with no opacity
        /// mask instead of UniformToFill clipped to the position image.
        /// </summary>
        [Exportable]
        [DomainField("S_Config_Products_Gadget_ApplyOpacityMask", DomainFieldType.Boolean)]
        public bool ApplyOpacityMask
        {
            get { return GetPropertyValue<bool>("ApplyOpacityMask"); }
            set { SetPropertyValue<bool>("ApplyOpacityMask", value); }
        }

        /// <summary>
        /// The solid region of this image gives the page rectangle that
        /// GetFlexyCompositionPreviewData places on FlexyPreviewImage.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_ImagePositionOpacityMask", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder="Resources")]
        public string FlexyImagePositionOpacityMask
        {
            get { return GetPropertyValue<string>("FlexyImagePositionOpacityMask"); }
            set { SetPropertyValue<string>("FlexyImagePositionOpacityMask", value); }
        }

        [DomainField("S_Config_Products_Gadget_PreviewImage", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        public string FlexyPreviewImage
        {
            get { return GetPropertyValue<string>("FlexyPreviewImage"); }
            set { SetPropertyValue<string>("FlexyPreviewImage", value); }
        }

        [DomainField("S_Config_Products_Gadget_PreviewOverlay", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        public string FlexyPreviewOverlay
        {
            get { return GetPropertyValue<string>("FlexyPreviewOverlay"); }
            set { SetPropertyValue<string>("FlexyPreviewOverlay", value); }
        }

        /// <summary>
        /// Shapes the page itself: GetPageElement clips the page to this image, and
        /// GetGadget2DPreviewElement scales the clipped page so that the image's solid region lands
        /// on the hole.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_ImageOpacityMask", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        public string ImageOpacityMask
        {
            get { return GetPropertyValue<string>("ImageOpacityMask"); }
            set { SetPropertyValue<string>("ImageOpacityMask", value); }
        }

        /// <summary>
        /// The solid region of this image marks where the page sits on PreviewImage, and the image
        /// doubles as the opacity mask of that area in the 2D preview.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_ImagePositionOpacityMask", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder="Resources")]
        public string ImagePositionOpacityMask
        {
            get { return GetPropertyValue<string>("ImagePositionOpacityMask"); }
            set { SetPropertyValue<string>("ImagePositionOpacityMask", value); }
        }

        [Exportable]
        [DomainField("S_Config_Products_Gadget_Page", DomainFieldType.Integer)]
        public int Page
        {
            get { return GetPropertyValue<int>("Page"); }
            set { SetPropertyValue<int>("Page", value); }
        }

        [DomainField("S_Config_Products_Gadget_PreviewImage", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        public string PreviewImage
        {
            get { return GetPropertyValue<string>("PreviewImage"); }
            set { SetPropertyValue<string>("PreviewImage", value); }
        }

        [DomainField("S_Config_Products_Gadget_PreviewOverlay", DomainFieldType.RepositoryImage)]
        [Exportable(FileInFolder = "Resources")]
        public string PreviewOverlay
        {
            get { return GetPropertyValue<string>("PreviewOverlay"); }
            set { SetPropertyValue<string>("PreviewOverlay", value); }
        }

        [DomainField("S_Config_Products_Gadget_PreviewRotationAngle", DomainFieldType.Integer)]
        [Exportable]
        public int PreviewRotationAngle
        {
            get { return GetPropertyValue<int>("PreviewRotationAngle"); }
            set { SetPropertyValue<int>("PreviewRotationAngle", value); }
        }

		/// <summary>
		/// The frame image for print output. Its region found with threshold 255 is the page area
		/// used by the size methods and by PostCompose.
		/// </summary>
		[Exportable(FileInFolder="Resources")]
        [DomainField("S_Config_Products_Gadget_PrintImage", DomainFieldType.RepositoryImage)]
        public string PrintImage
        {
            get { return GetPropertyValue<string>("PrintImage"); }
            set { SetPropertyValue<string>("PrintImage", value); }
        }

        /// <summary>
        /// A non-zero value makes PostCompose rotate the composed file and re-save it as JPEG
        /// before placing it.
        /// </summary>
        [DomainField("S_Config_Products_Gadget_PrintRotationAngle", DomainFieldType.Integer)]
        [Exportable]
        public int PrintRotationAngle
        {
            get { return GetPropertyValue<int>("PrintRotationAngle"); }
            set { SetPropertyValue<int>("PrintRotationAngle", value); }
        }

		[Association]
		public Product Product
		{
			get { return GetPropertyValue<Product>("Product"); }
			set { SetPropertyValue<Product>("Product", value); }
		}

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Runs only when a new object is created, so new pages start with masking on; pages
            // loaded from the database keep their stored value.
            ApplyOpacityMask = true;
        }

        /// <summary>
        /// Caches the first successful measurement of PrintImage, so later calls skip reading the
        /// file; it stays Size.Empty while there is no print image or its file is missing.
        /// </summary>
        private Size printImageGetDefaultCropSize = Size.Empty;
        /// <summary>
        /// The size of the print image's frame region, measured with threshold 255. The
        /// originalSize argument does not enter the result.
        /// </summary>
        public Size GetDefaultCropSize(Size originalSize)
        {
            if (PrintImage.HasContent())
            {
                if (!printImageGetDefaultCropSize.IsEmpty)
                {
                    return printImageGetDefaultCropSize;
                }

                var imageFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(PrintImage);
                if (imageFile.Exists)
                {
                    var rect = ImagingUtils.GetImagePositionInsideFrame(imageFile.FullName, 255);
                    printImageGetDefaultCropSize = new Size(rect.Width, rect.Height);
                    return printImageGetDefaultCropSize;
                }
            }

            return Size.Empty;
        }

        /// <summary>
        /// The same measurement as GetDefaultCropSize, but read from the file on every call; it
        /// returns Size.Empty when there is no print image or no file.
        /// </summary>
        public Size GetElementSize()
        {
            if (PrintImage.HasContent())
            {
                var imageFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(PrintImage);
                if (imageFile.Exists)
                {
                    var rect = ImagingUtils.GetImagePositionInsideFrame(imageFile.FullName, 255);
                    return new Size(rect.Width, rect.Height);
                }
            }

            return Size.Empty;
        }

        /// <summary>
        /// Comma-separated field names for the editor, with '+' joining names inside an entry.
        /// After the semicolon, a text key followed by a colon introduces the Flexy preview fields.
        /// </summary>
        public override string GetFields()
        {
            return "Page,PreviewImage+ImagePositionOpacityMask,PreviewOverlay+PrintImage,ApplyOpacityMask,PreviewRotationAngle+PrintRotationAngle;"
                + "S_Texts_FlexyCompositionEditorPreview:FlexyPreviewImage+FlexyImagePositionOpacityMask+FlexyPreviewOverlay";
        }

        /// <summary>
        /// A null image name is replaced by "" before lookup, so a missing name simply becomes a
        /// file that does not exist. With both a background and a position file, the page rectangle
        /// comes from the position image's solid region and the page size from the background. With
        /// only an overlay, the whole overlay is the page, for example a 800x600 overlay gives
        /// Rect(0,0,800,600). Otherwise the result is null.
        /// </summary>
        public FlexyCompositionPreviewData GetFlexyCompositionPreviewData(OrderLine orderLine)
        {
            var backgroundFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(FlexyPreviewImage.OrDefault(""));
            var positionFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(FlexyImagePositionOpacityMask.OrDefault(""));
            var overlayFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(FlexyPreviewOverlay.OrDefault(""));

            // The overlay is optional in this branch: the foreground is loaded by
            // GetBitmapImageOrNull even when overlayFile is absent.
            if (backgroundFile.Exists && positionFile.Exists)
            {
                return new FlexyCompositionPreviewData()
                       	{
                       		BackgroundImage = ImagingUtils.GetBitmapImageOrNull(backgroundFile.FullName, true),
							ForegroundImage = ImagingUtils.GetBitmapImageOrNull(overlayFile.FullName, true),
                       		PagePositionBasedOnBackgroundImage = ImagingUtils.GetSolidImagePositionInsideFrame(positionFile.FullName).ToRect(),
                       		PageSizeBasedOnBackgroundImage = ImagingUtils.GetImageSizeInPixel(backgroundFile.FullName),
                       	};
            }
            else if (overlayFile.Exists)
            {
                var pageSize = ImagingUtils.GetImageSizeInPixel(overlayFile.FullName);
                return new FlexyCompositionPreviewData()
                       	{
                       		ForegroundImage = ImagingUtils.GetBitmapImageOrNull(overlayFile.FullName, true),
                       		PagePositionBasedOnBackgroundImage = new Rect(0, 0, pageSize.Width, pageSize.Height),
                       		PageSizeBasedOnBackgroundImage = pageSize,
                       	};
            }

            return null;
        }

        /// <summary>
        /// useViewBox is set to true and never changed, so the 2D element is always wrapped in a
        /// Viewbox and scales to the space its parent gives it.
        /// </summary>
        public FrameworkElement GetGadgetPreviewElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height)
        {
            var element = pageElement;

            var useViewBox = true;
            {
                element = GetGadget2DPreviewElement(orderLine, pageElement, width, height);
            }

            if (useViewBox)
            {
                return new Viewbox()
                {
                    Child = element,
                };
            }
            else
            {
                return element;
            }
        }

        /// <summary>
        /// Returns null unless masking is on, the order line has a cropped image for this page, the
        /// page has a PreviewImage, and that image has no ProductFrame. The two checks on
        /// PreviewImage together leave only the case of a preview image with no frame.
        /// </summary>
        public GiftPositionData GetGiftPositionData(OrderLine orderLine, int page)
        {
            if (!ApplyOpacityMask)
            {
                return null;
            }

            var orderLineImage = orderLine.GetImageByPagePosition(page);
            if (orderLineImage == null)
            {
                return null;
            }

            if (!orderLineImage.ApplyCrop)
            {
                return null;
            }

            if (PreviewImage.HasContent() && orderLineImage.ProductFrame != null)
            {
                return null;
            }

            if (PreviewImage.IsNullOrEmpty())
            {
                return null;
            }

            var backgroundFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(PreviewImage.OrDefault(""));

            // A colour variant that has its own preview image replaces the page's background.
            if (orderLine.Color != null && orderLine.Color.PreviewImage != null)
            {
                backgroundFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(orderLine.Color.PreviewImage.OrDefault(""));
            }

            var positionFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(ImagePositionOpacityMask.OrDefault(""));
            // If the position file is missing, the hole falls back to a 100x100 rectangle at the
            // origin.
            Rect position = new Rect(0, 0, 100, 100);
            if (positionFile.Exists)
            {
                position = ImagingUtils.GetSolidImagePositionInsideFrame(positionFile.FullName).ToRect();
            }

            var overlayFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(PreviewOverlay.OrDefault(""));

            return new GiftPositionData()
            {
                BackgroundImage = ImagingUtils.GetBitmapImageOrNull(backgroundFile.FullName, true),
                ImageMaskImage = ImagingUtils.GetBitmapImageOrNull(positionFile.FullName, true),
                OverlayImage = ImagingUtils.GetBitmapImageOrNull(overlayFile.FullName, true),
                HolePositionBasedOnBackgroundImage = position
            };
        }

        /// <summary>
        /// Depends only on PrintImage: pagePosition and orderLine do not change the result, which
        /// is Size.Empty when there is no print image or no file.
        /// </summary>
        public Size GetDalvoVikPageSize(int pagePosition, OrderLine orderLine = null)
        {
            if (PrintImage.HasContent())
            {
                var imageFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(PrintImage);
                if (imageFile.Exists)
                {
                    var rect = ImagingUtils.GetImagePositionInsideFrame(imageFile.FullName, 255);
                    return new Size(rect.Width, rect.Height);
                }
            }

            return Size.Empty;
        }

        /// <summary>
        /// Only acts when PrintImage is set, and overwrites file. The composed image is drawn into
        /// the print image's frame on a canvas the size of the print image. That canvas is then
        /// centred on a bitmap of the channel size, and the bitmap is saved back to the same path
        /// as PNG.
        /// </summary>
        public void PostCompose(OrderLine orderLine, FileInfoEx file)
        {
            if (PrintImage.HasContent())
            {
                // When the product uses the print image only for positioning, the frame is not
                // painted over the photo. Instead its fully opaque pixels are cut out to
                // transparent, and no black fill is drawn behind the result.
                var allowTransparent = true;
                if (orderLine.Product.UsePrintImageOnlyForPositioning)
                {
                    allowTransparent = false;
                }

                var orderableChannel = orderLine.OutputProfileChannel;
                var channelSize = new Size(orderableChannel.MaxWidthInPixels, orderableChannel.MaxHeightInPixels);

                var imageFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(PrintImage);
                if (imageFile.Exists)
                {
                    var pagePositionImageSize = ImagingUtils.GetImageSizeInPixel(imageFile.FullName);
                    // The channel's maximum pixel size is adjusted against the print image's pixel
                    // size before it becomes the final output size.
                    channelSize = channelSize.GetAdjustedSize(pagePositionImageSize);

                    var imagePositionInsideFrame = ImagingUtils.GetImagePositionInsideFrame(imageFile.FullName, 255);

                    using (Bitmap enlargedImage = new Bitmap((int)pagePositionImageSize.Width, (int)pagePositionImageSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                    {
                        using (Graphics graphics = Graphics.FromImage(enlargedImage))
                        {
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                            if (PrintRotationAngle != 0)
                            {
                                // Rotation is saved to file.FullName first, because the next step
                                // reads the image back from that path.
                                using (IImage image = ImagingUtils.OpenImage(file.FullName))
                                {
                                    image.Rotate(PrintRotationAngle);
                                    image.Save(file.FullName, ImageFileFormat.Jpeg, 90);
                                }
                            }

                            // Image.FromFile keeps the file locked until it is disposed. This
                            // using must therefore end before bitmap.Save writes to the same path.
                            using (var customImage = System.Drawing.Image.FromFile(file.FullName))
                            {
                                var useAdjustedRectangle = imagePositionInsideFrame.ToRect().GetOuterRect(new Size(customImage.Width, customImage.Height));
                                // Inflate grows the rectangle 5 px on every side so the photo
                                // overlaps the frame edge. For example, (100,50,400,300) becomes
                                // (95,45,410,310).
                                useAdjustedRectangle.Inflate(5, 5);
                                Rectangle customImagePosition = new Rectangle(
                                    (int)useAdjustedRectangle.X,
                                    (int)useAdjustedRectangle.Y,
                                    (int)useAdjustedRectangle.Width,
                                    (int)useAdjustedRectangle.Height);

                                graphics.DrawImage(customImage, customImagePosition);
                            }

                            // The frame is drawn on top at its own size, so only its transparent
                            // parts let the photo show through.
                            if (allowTransparent)
                            {
                                using (var pagePositionImage = System.Drawing.Image.FromFile(imageFile.FullName))
                                {
                                    graphics.DrawImage(pagePositionImage, new Rectangle(0, 0, pagePositionImage.Width, pagePositionImage.Height));
                                }
                            }

                            if (!allowTransparent)
                            {
                                using (Bitmap pagePositionImage = (Bitmap)System.Drawing.Image.FromFile(imageFile.FullName))
                                {
                                    // This checks each pixel one by one: wherever the print image
                                    // is fully opaque (alpha 255), the composed pixel is made
                                    // transparent. Pixels with alpha below 255 keep the photo.
                                    for (int x = 0; x < pagePositionImage.Width; x++)
                                    {
                                        for (int y = 0; y < pagePositionImage.Height; y++)
                                        {
                                            if (pagePositionImage.GetPixel(x, y).A == 255)
                                            {
                                                enlargedImage.SetPixel(x, y, System.Drawing.Color.Transparent);
                                            }
                                        }
                                    }
                                }
                            }

                            using (Bitmap bitmap = new Bitmap((int)channelSize.Width, (int)channelSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                            {
                                using (Graphics channelGraphics = Graphics.FromImage(bitmap))
                                {
                                    // Centres the composite on the channel. enlargedImage.Width is
                                    // an int, so it is halved with integer division: a channel
                                    // 1200 wide and an image 1001 wide give 600 - 500 = 100. If
                                    // the image is larger than the channel, the offset goes
                                    // negative and the edges are cut off.
                                    Rectangle dstRect = new Rectangle(
                                        Convert.ToInt32(channelSize.Width / 2 - (enlargedImage.Width) / 2),
                                        Convert.ToInt32(channelSize.Height / 2 - (enlargedImage.Height) / 2),
                                        enlargedImage.Width,
                                        enlargedImage.Height);

                                    channelGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    channelGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                    channelGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                    channelGraphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                                    if (allowTransparent)
                                    {
                                        // Black goes only under the composite's area. The rest of
                                        // the channel bitmap stays transparent in the PNG.
                                        channelGraphics.FillRectangle(System.Drawing.Brushes.Black, dstRect);
                                    }

                                    channelGraphics.DrawImage(enlargedImage, dstRect);
                                }

                                bitmap.Save(file.FullName, ImageFormat.Png);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the first order image's product frame supports preview frames, that frame builds
        /// the whole element. Otherwise a Grid is layered from three parts: the preview background,
        /// the page element placed in the hole of ImagePositionOpacityMask, and PreviewOverlay on
        /// top.
        /// </summary>
        private FrameworkElement GetGadget2DPreviewElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height)
        {
            OrderLineImage orderLineImage = orderLine.Images.FirstOrDefault();
            if (orderLineImage != null && orderLineImage.ProductFrame != null && orderLineImage.ProductFrame.SupportsPreviewFrame)
            {
                // The source image is requested at 1000x1000 and is disposed in finally once the
                // frame has built its element, even if that call throws.
                var imageSource = orderLineImage.GetImageSourceAsImage(false, new Size(1000, 1000));
                try
                {
                    var bitmapSource = imageSource.BitmapSource;
                    return orderLineImage.ProductFrame.GetPreviewUIElement(orderLine.Product, orderLine.OutputProfileChannel, bitmapSource, new Size(width, height), orderLineImage.ApplyCrop);
                }
                finally
                {
                    if (imageSource != null)
                    {
                        imageSource.Dispose();
                    }
                }
            }

            var result = new Grid();
            var element = GetPageElement(orderLine, pageElement, width, height);

            if (!string.IsNullOrEmpty(PreviewImage) && !string.IsNullOrEmpty(ImagePositionOpacityMask))
            {
                var previewFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(PreviewImage);
                var positionFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(ImagePositionOpacityMask);

                if (previewFile.Exists && positionFile.Exists)
                {
                    var backgroundImage = ImagingUtils.GetBitmapImage(previewFile.FullName, true);
                    var positionImage = ImagingUtils.GetBitmapImage(positionFile.FullName, true);

                    // The position image's pixel size fixes the coordinate space. The background,
                    // the hole rectangle and the overlay are all laid out in it.
                    var canvas = new Canvas()
                    {
                        Width = positionImage.PixelWidth,
                        Height = positionImage.PixelHeight
                    };

                    result.Width = canvas.Width;
                    result.Height = canvas.Height;

                    var previewImageControl = new Image()
                    {
                        Source = backgroundImage,
                        Width = canvas.Width,
                        Height = canvas.Height
                    };
                    canvas.Children.Add(previewImageControl);

                    var imagePosition = ImagingUtils.GetSolidImagePositionInsideFrame(positionFile.FullName);
                    var position = imagePosition.ToRect();

                    if(!string.IsNullOrEmpty(ImageOpacityMask))
                    {
                        var imageOpacityMaskFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(ImageOpacityMask);
                        if(imageOpacityMaskFile.Exists)
                        {
                            var imageOpacityMaskPosition = ImagingUtils.GetSolidImagePositionInsideFrame(imageOpacityMaskFile.FullName).ToRect();
                            var imageOpacityMaskSize = ImagingUtils.GetImageSizeInPixel(imageOpacityMaskFile.FullName);
                            // The mask image is scaled so that its solid region exactly covers the
                            // hole. For example, a 200-wide mask with its solid part at x=20,
                            // width 160, and a hole at x=100, width 320, gives scaleWidth =
                            // 200*320/160 = 400 and newX = 100 - 20*400/200 = 60. The mask then
                            // spans 60..460 and its solid part 100..420.
                            var positionFileRect = new Rect(position.X, position.Y, position.Width, position.Height);
                            var scaleWidth = imageOpacityMaskSize.Width * positionFileRect.Width / imageOpacityMaskPosition.Width;
                            var scaleHeight = imageOpacityMaskSize.Height * positionFileRect.Height / imageOpacityMaskPosition.Height;
                            var newX = positionFileRect.X - imageOpacityMaskPosition.X * scaleWidth / imageOpacityMaskSize.Width;
                            var newY = positionFileRect.Y - imageOpacityMaskPosition.Y * scaleHeight / imageOpacityMaskSize.Height;
                            position = new Rect(newX, newY, scaleWidth, scaleHeight);
                        }
                    }

                    Stretch stretch = ApplyOpacityMask ? Stretch.UniformToFill : Stretch.Fill;
                    // The page is painted through a VisualBrush instead of being added as a child,
                    // so it can be stretched to the hole's size.
                    var elementBrush = new VisualBrush(element)
                    {
                        Stretch = stretch
                    };
                    var elementGrid = new Grid()
                    {
                        Background = elementBrush,
                        Width = position.Width,
                        Height = position.Height                        
                    };

                    var elementCanvas = new Canvas()
                    {
                        Background = Brushes.Transparent,
                        Width = canvas.Width,
                        Height = canvas.Height
                    };
                    elementCanvas.Children.Add(elementGrid);
                    Canvas.SetLeft(elementGrid, position.X);
                    Canvas.SetTop(elementGrid, position.Y);

                    // Only in masking mode is the page layer clipped to the shape of the position
                    // image. In Fill mode the full rectangle shows.
                    if (stretch == Stretch.UniformToFill)
                    {
                        elementCanvas.OpacityMask = new ImageBrush()
                        {
                            ImageSource = positionImage,
                        };
                    }

                    canvas.Children.Add(elementCanvas);
                    result.Children.Add(canvas);
                }
            }

            // Without a background and position file pair, the page element itself becomes the
            // content, unframed.
            if (result.Children.Count == 0)
            {
                result.Children.Add(element);
            }

            if (!string.IsNullOrEmpty(PreviewOverlay))
            {
                var previewOverlayFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(PreviewOverlay);
                if (previewOverlayFile.Exists)
                {
                    var backgroundImage = ImagingUtils.GetBitmapImage(previewOverlayFile.FullName, true);
                    // If no background canvas was built, result.Width and Height were never set
                    // and stay NaN, so the overlay sizes through layout instead.
                    var image = new Image
                    {
                        Source = backgroundImage,
						HorizontalAlignment = HorizontalAlignment.Stretch,
						VerticalAlignment = VerticalAlignment.Stretch,
						Width = result.Width,
						Height = result.Height
                    };
                    result.Children.Add(image);
                }
            }

            return result;
        }

        /// <summary>
        /// If the ImageOpacityMask file exists, returns a canvas of the mask's pixel size: the page
        /// fills it with UniformToFill and is clipped by the mask, which is stretched to the same
        /// size. Otherwise pageElement is returned unchanged.
        /// </summary>
        private FrameworkElement GetPageElement(OrderLine orderLine, FrameworkElement pageElement, double width, double height)
        {
            if (!string.IsNullOrEmpty(ImageOpacityMask))
            {
                var imageOpacityMaskFile = DiLandRepository.Current.ImagesDirectory.GetChildFile(ImageOpacityMask);
                if (imageOpacityMaskFile.Exists)
                {
                    var backgroundImage = ImagingUtils.GetBitmapImage(imageOpacityMaskFile.FullName, true);

                    var canvas = new Canvas()
                    {
                        Width = backgroundImage.PixelWidth,
                        Height = backgroundImage.PixelHeight
                    };

                    Stretch stretch = Stretch.UniformToFill;
                    var elementBrush = new VisualBrush(pageElement)
                    {
                        Stretch = stretch
                    };
                    var elementGrid = new Grid()
                    {
                        Background = elementBrush,
                        Width = canvas.Width,
                        Height = canvas.Height
                    };

                    var elementCanvas = new Canvas()
                    {
                        Background = Brushes.Transparent,
                        Width = canvas.Width,
                        Height = canvas.Height
                    };
                    elementCanvas.Children.Add(elementGrid);
                    Canvas.SetLeft(elementGrid, 0);
                    Canvas.SetTop(elementGrid, 0);

                    if (stretch == Stretch.UniformToFill)
                    {
                        elementCanvas.OpacityMask = new ImageBrush()
                        {
                            ImageSource = backgroundImage,
                            Stretch = Stretch.Fill
                        };
                    }

                    canvas.Children.Add(elementCanvas);
                    return canvas;
                }
            }

            return pageElement;
        }
    }
}
