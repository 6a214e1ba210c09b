/*
 * Copies the original image files of a stored order into per-event folders under a destination
 * directory, naming each copy after its event photo id with a .jpg extension. The order is loaded
 * by key in a fresh Session both when sizing progress and when executing, so the job holds only
 * the key. Rotated images are re-saved after copying, and lines whose product is an
 * EventContactSheetProduct with numbering enabled get a caption drawn onto the archived copy by
 * AddCaption. Progress advances once per copied image, and a missing order ends the run with
 * nothing copied.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;

#endregion

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ArchiveForEventsJob : Job
    {
        #region Fields

        /// <summary>
        /// Parent folder under which a child folder per event id is obtained for the copies.
        /// </summary>
        private readonly DirectoryInfoEx destinationDirectory;
        /// <summary>
        /// Persistent key of the Order; the order object is fetched again inside each method's own
        /// Session.
        /// </summary>
        private readonly object orderToArchiveKey;

        #endregion

        #region Constructors

        public ArchiveForEventsJob(object orderToArchiveKey, DirectoryInfoEx destinationDirectory)
        {
            this.orderToArchiveKey = orderToArchiveKey;
            this.destinationDirectory = destinationDirectory;
        }

        #endregion

        #region Overrides

        public override bool CancellationSupported
        {
            get { return true; }
        }

        public override bool ProgressSupported
        {
            get { return true; }
        }

        /// <summary>
        /// Sums the image counts of all lines, e.g. lines with 3, 0 and 5 images give 8; returns 0
        /// when the key no longer finds an order.
        /// </summary>
        protected override int GetProgressMaximum()
        {
            var progressValue = 0;
            using (var uof = new Session())
            {
                var order = uof.GetObjectByKey<Order>(this.orderToArchiveKey);
                if (order != null)
                {
                    var lines = order.Lines;
                    foreach (var line in lines)
                    {
                        progressValue += line.Images.Count;
                    }
                }
            }
            return progressValue;
        }

        protected override void OnExecute()
        {
            using (var tempContext = new TemporaryContext())
            {
                using (var uow = new Session())
                {
                    var order = uow.GetObjectByKey<Order>(this.orderToArchiveKey);
                    if(order == null)
                    {
                        return;
                    }

                    order.Unprotect();

                    // The loop iterates a list snapshot of the lines rather than the live
                    // collection.
                    var lines = order.Lines.ToList();
                    foreach (var line in lines)
                    {
                        // Lines without images are skipped, so no event folder is requested for
                        // them.
                        if (line.Images.Count > 0)
                        {
                            var eventId = order.EventId;
                            
                            // The target folder is derived from the order's event id and is
                            // requested again for each line that has images.
                            var directoryChannel = this.destinationDirectory.GetUniqueChildDirectory(eventId);
                            foreach (var image in line.Images)
                            {
                                var sourceFile = image.GetOriginalImageFile();
                                // Images whose original file is missing are skipped and add
                                // nothing to progress.
                                if(sourceFile.Exists)
                                {
                                        // The copy is named after the event photo id with its
                                        // extension forced to .jpg, e.g. 'P0012.png' becomes
                                        // 'P0012.jpg'; the folder is asked for a unique child
                                        // file, and CopyTo overwrites if that path already exists.
                                        var targetFile = directoryChannel.GetUniqueChildFile(Path.ChangeExtension(image.EventPhotoId, ".jpg"));
                                        sourceFile.CopyTo(targetFile.FullName, true);
                                        // Rotation happens only for a non-zero angle; the rotated
                                        // image replaces the copy in place at JPEG quality 100,
                                        // before any caption is stamped, so the caption is drawn
                                        // on the rotated result.
                                        if(!image.Angle.Equals(0))
                                        {
                                            using(var imageToArchive = ImagingUtils.OpenImage(targetFile.FullName))
                                            {
                                                imageToArchive.Rotate(image.Angle);
                                                imageToArchive.Save(targetFile.FullName, ImageFileFormat.Jpeg, 100);
                                            }
                                        }
                                        // Captions are added only for EventContactSheetProduct
                                        // lines with SavePhotosWithNumbering set; the product
                                        // builds the text from the event id and photo id.
                                        var calendarProduct = line.Product as EventContactSheetProduct;
                                        if (calendarProduct != null && calendarProduct.SavePhotosWithNumbering)
                                        {
                                            var text = calendarProduct.SolveCaptionText(order.EventId, image.EventPhotoId);
                                            AddCaption(targetFile, text, calendarProduct, line.OutputProfileChannel);
                                        }

                                    this.IncrementProgressValue(1);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stamps the caption onto the archived JPEG in place: the font grows until its line height
        /// reaches a share of the image height, text and background box are placed by the product's
        /// alignment and millimetre margins, and the result overwrites the file. Any exception is
        /// logged and swallowed, so the archive run continues with the next image.
        /// </summary>
        private void AddCaption(FileInfoEx file, string captionText, EventContactSheetProduct product, OutputProfileChannel channel)
        {
            try
            {
                using (var tempContext = new TemporaryContext())
                {
                    // The image is loaded from a temporary copy because Image.FromFile keeps its
                    // source file locked until disposed, which would block saving back to the
                    // original path.
                    var tempFile = tempContext.GetFile(null);
                    file.CopyTo(tempFile.FullName, true);
                    using(Image imageToStamp = Image.FromFile(tempFile.FullName))
                    {
                        using(Graphics g = Graphics.FromImage(imageToStamp))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.SmoothingMode = SmoothingMode.HighQuality;
                            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            g.CompositingQuality = CompositingQuality.HighQuality;

                            var dpiX = channel.GetDpiX();

                            // dpCount is the pixel value returned for 0.1 cm at the channel's
                            // horizontal DPI; it scales both the font size steps and the
                            // millimetre margins below, e.g. if it is 12, a 5 mm margin becomes 60
                            // px.
                            var dpCount = MeasureUtils.ConvertCmToPixel(0.1, channel.GetDpiX());

                            // A null or empty font setting yields empty Props, so every lookup
                            // falls back to its default: Arial, not bold, not italic.
                            var props = string.IsNullOrEmpty(product.SavedPhotoCaptionFont)
                                            ? new Props()
                                            : Props.Parse(product.SavedPhotoCaptionFont);
                            string fontFamily = props.GetProperty("FontFamily", "Arial");
                            var fontSize = 1;
                            var fontStyle = FontStyle.Regular;
                            if (props.GetProperty("Bold", false))
                                fontStyle = FontStyle.Bold;
                            // Italic is OR-ed in, so both flags set give Bold | Italic.
                            if (props.GetProperty("Italic", false))
                                fontStyle |= FontStyle.Italic;

                            var stringFont = new Font(fontFamily, (float)(fontSize * dpCount), fontStyle, GraphicsUnit.Pixel);
                            System.Drawing.Brush stringBrush;
                            // If the text color string cannot be parsed, the text falls back to
                            // black.
                            try
                            {
                                stringBrush = new SolidBrush(ColorTranslator.FromHtml(product.SavedPhotoCaptionColor));
                            }
                            catch
                            {
                                stringBrush = Brushes.Black;
                            }

                            System.Drawing.Brush backgroundBrush;
                            try
                            {
                                double transparency = product.SavedPhotoCaptionBackgroundColorTransparency;
                                // Transparency is a percentage clamped to 0..100 and turned into
                                // alpha as round(255*(100 - t)/100): 0 gives 255 (opaque), 25
                                // gives 191, 100 gives 0 (invisible). Any failure here falls back
                                // to opaque white.
                                if(transparency > 100)
                                {
                                    transparency = 100;
                                }
                                if(transparency < 0)
                                {
                                    transparency = 0;
                                }
                                var color = ColorTranslator.FromHtml(product.SavedPhotoCaptionBackgroundColor);
                                var colorWithTransparency = Color.FromArgb((int)Math.Round(255*(100 - transparency)/100), color);
                                backgroundBrush = new SolidBrush(colorWithTransparency);
                            }
                            catch (Exception)
                            {

                                backgroundBrush = Brushes.White;
                            }

                            // Images wider than tall use the first ratio; portrait and square
                            // images use the second. The limit is that ratio of the image height.
                            var maxCaptionHeightRatio = imageToStamp.Width > imageToStamp.Height ? 0.06862745098039216d : 0.046052631578947366d;

                            
                            var maxCaptionHeight = maxCaptionHeightRatio*imageToStamp.Height;
                            
                            var captionText2 = captionText;

                            // Font size starts at 1 and rises one step at a time; the loop stops
                            // at the first size whose measured height reaches the limit, so the
                            // caption ends at or just above it. If size 1 already reaches the
                            // limit, the loop body never runs.
                            var textSize = g.MeasureString(captionText2, stringFont);
                            while (textSize.Height < maxCaptionHeight)
                            {

                                stringFont = new Font(fontFamily, (float) (fontSize*dpCount), fontStyle, GraphicsUnit.Pixel);
                                textSize = g.MeasureString(captionText2, stringFont);
                                if (textSize.Height >= maxCaptionHeight)
                                    break;
                                fontSize++;


                            }

                            var left = 0.0;
                            var top = 0.0;
                            // Left and right alignment offset the text by their margin from the
                            // matching edge; any other value centers it. Image width is halved
                            // with integer division, e.g. 3001 px gives 1500.
                            switch (product.SavedPhotoCaptionHorizontalAlignment)
                            {
                                case ItemHorizontalAlignment.Left:
                                    left = product.SavedPhotoCaptionMarginLeftInMm*dpCount;
                                    break;
                                case ItemHorizontalAlignment.Right:
                                    left = imageToStamp.Width - textSize.Width - product.SavedPhotoCaptionMarginRightInMm*dpCount;    
                                    break;
                                case ItemHorizontalAlignment.Center:
                                default:
                                    left = (imageToStamp.Width/2) - textSize.Width/2;
                                    break;
                            }

                            // Vertical placement follows the same rules, using the top and bottom
                            // margins and the measured text height.
                            switch (product.SavedPhotoCaptionVerticalAlignment)
                            {
                                case ItemVerticalAlignment.Top:
                                    top = product.SavedPhotoCaptionMarginTopInMm*dpCount;
                                    break;
                                case ItemVerticalAlignment.Bottom:
                                    top = imageToStamp.Height - textSize.Height - product.SavedPhotoCaptionMarginBottomInMm*dpCount;
                                    break;
                                case ItemVerticalAlignment.Center:
                                default:
                                    top = (imageToStamp.Height/2) - textSize.Height/2;
                                    break;
                            }
                            
                            // The background box covers exactly the measured text area and is
                            // filled before the string is drawn, so the text sits on top.
                            var rect = new RectangleF((float) left, (float) top, textSize.Width, textSize.Height);


                            g.FillRectangle(backgroundBrush, rect);
                            g.DrawString(captionText2, stringFont, stringBrush, new PointF((float)left, (float)top));
                        }
                        // Saving overwrites the archived file with the default JPEG encoder
                        // settings, not the quality 100 used for rotation.
                        imageToStamp.Save(file.FullName, ImageFormat.Jpeg);
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.GetLogger(this).Error("Eccezione in ApplyDefaultImageCommands", ex);
            }
        }
        #endregion
    }
}
