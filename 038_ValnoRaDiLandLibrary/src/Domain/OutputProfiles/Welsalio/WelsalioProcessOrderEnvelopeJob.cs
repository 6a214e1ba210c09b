/*
 * Turns each order line of an envelope into up to three PDFs, for the photo, white and gloss
 * layers, and drops them into the profile's hot folders. Nothing is built while any of the three
 * folders still holds a file. Every PDF is first written to a temporary file and recorded in a
 * copy list, and the copies to the folders happen only after all lines have been built. Products
 * with MergeAllPages get their pages overlaid into one PNG by BuildOnePage. Other products use
 * their single composed page. The white and gloss PDFs draw one small rectangle in a named spot
 * color for each qualifying pixel of a mask, then fill them all at once.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Welsalio {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using DevExpress.Xpo;
  using ValnoRa.Base.IO;
  using System.Windows;
  using ValnoRa.Base.Collections;
  using System.Drawing;
  using System.IO;
  using ValnoRa.Base.Imaging;
  using ValnoRa.Base;
  using pdf = iTextSharp.text.pdf;

  internal class WelsalioProcessOrderEnvelopeJob : ProcessOrderEnvelopeJob {
    public WelsalioProcessOrderEnvelopeJob(object orderEnvelopeKey)
      : base(orderEnvelopeKey) {
    }

    protected override void ProcessOrderEnvelope(OrderEnvelope orderEnvelope) {
      using (var context = new TemporaryContext()) {
        var outputProfile = (WelsalioOutputProfile)orderEnvelope.OutputProfile;
        var photoDir = new DirectoryInfoEx(outputProfile.PhotoDestination, true);
        var whiteDir = new DirectoryInfoEx(outputProfile.WhiteDestination, true);
        var glossDir = new DirectoryInfoEx(outputProfile.GlossDestination, true);
        var dirs = new[] { photoDir, whiteDir, glossDir };
        // The "*" pattern matches every file, so a single leftover file in any of the three
        // folders throws before anything is composed or written.
        if (dirs.Any(x => x.GetFiles("*").Count > 0)) {
          throw new ApplicationException("There are pending items in the queues");
        }

        // Maps a temporary source path to its hot-folder destination. Copying is deferred to the
        // end, so an exception while building a later line leaves no output from earlier lines in
        // the folders.
        var copyList = new Dictionary<string, string>();
        foreach (var orderLine in orderEnvelope.OrderLinesInThisEnvelope) {
          var oc = orderLine.OutputProfileChannel as WelsalioOutputProfileChannel;
          // Takes the texture file name without extension and upper-cases it. For example, a
          // texture "wood.png" gives "+TextureWOOD", and no texture gives an empty string.
          var textureString = orderLine.Texture.HasContent() ? "+Texture" + Path.GetFileNameWithoutExtension(orderLine.Texture).ToUpperInvariant() : string.Empty;
          string productName = orderLine.Product.Name;
          // The {0} placeholder is filled later with "P", "W" or "G". For example, envelope 12,
          // end user "rossi" and texture "wood.png" give "12_<purged
          // product>_ROSSI+TextureWOOD_P.pdf" for the photo layer.
          var pdfName = orderEnvelope.Number + "_" + productName.Purge('_') + "_" + orderEnvelope.Order.EndUserName.ToUpperInvariant() + textureString + "_{0}" + ".pdf";
          if (orderLine.Product.MergeAllPages) {
            // These are two temporary PNG targets: fileOutF for all merged pages and fileOut for
            // the gloss-flagged pages only. Each exists afterwards only if BuildOnePage saved an
            // image into it.
            var fileOutF = context.GetFile();
            var fileOut = context.GetFile();
            // The photo layer merges every page that has no single order-line image; the gloss
            // pass below keeps only pages flagged ApplyWelsalioGloss, and if none is flagged no file
            // is written and no gloss PDF is queued.
            BuildOnePage(orderLine, fileOutF, x => true);
            var dir = photoDir;

            BuildOnePage(orderLine, fileOut, x => x.ApplyWelsalioGloss);
            if (fileOut.Exists) {
              var destination = glossDir.GetChildFile(string.Format(pdfName, "G"));
              var glossFront = context.GetFile();
              var glossPdf = context.GetFile();
              fileOut.CopyTo(glossFront.FullName, true);
              var rect = orderLine.Product.GetPostComposePrintRect();
              // The gloss layer covers every fully opaque pixel of the merged gloss-page image in
              // the RDG_GLOSS spot color.
              CreateTransparencyPdf(glossFront.FullName, oc.GetDpiX(), "RDG_GLOSS", Color.FromArgb(133, 166, 177), orderLine.Product.GetPostComposePrintRect(), glossPdf.FullName);
              copyList.Add(glossPdf.FullName, destination.FullName);
            }

            // The white layer is built from the same merged image as the photo. It is queued only
            // when the channel asks for white and at least one page was merged.
            if (oc.ProducesWhite && fileOutF.Exists) {
              var destination = whiteDir.GetChildFile(string.Format(pdfName, "W"));
              var whiteFront = context.GetFile();
              var whitePdf = context.GetFile();
              fileOutF.CopyTo(whiteFront.FullName, true);
              var rect = orderLine.Product.GetPostComposePrintRect();
              CreateTransparencyPdf(whiteFront.FullName, oc.GetDpiX(), "RDG_WHITE", Color.FromArgb(152, 145, 143), orderLine.Product.GetPostComposePrintRect(), whitePdf.FullName);
              copyList.Add(whitePdf.FullName, destination.FullName);
            }

            // The photo PDF embeds the merged PNG at the channel's horizontal dpi.
            if (fileOutF.Exists) {
              var destination2 = dir.GetChildFile(string.Format(pdfName, "P"));
              var photoFront = context.GetFile();
              CreatePhotoPdf(fileOutF.FullName, oc.GetDpiX(), photoFront.FullName);
              copyList.Add(photoFront.FullName, destination2.FullName);
            }
          } else {
            // Single() throws unless the line has exactly one page, so a product without
            // MergeAllPages must carry exactly one page.
            var page = orderLine.Pages.Single();
            var orderLineImage = page.GetSingleOrderLineImageInThisPage();
            // A white decoration image gets a white layer but no photo layer, as the check further
            // down shows.
            var isPhotoOnTheWhite = orderLineImage != null && orderLineImage.IsWelsalioWhiteDecoration;
            var dest = photoDir;
            // The page is composed once, and the result feeds both the white mask and the photo
            // PDF.
            var fileOut = page.Compose();
            var photoSize = ValnoRa.Base.Imaging.ImagingUtils.GetImageSizeInPixel(fileOut.FullName);
            // For a textured line, the gloss layer comes from the texture file in the repository's
            // textures folder, not from the composed page.
            if (orderLine.Texture.HasContent()) {
              var orderTexture = DiLandRepository.Current.TexturesDirectory.GetChildFile(orderLine.Texture);
              var destination = glossDir.GetChildFile(string.Format(pdfName, "G"));
              var glossFront = context.GetFile();
              var glossPdf = context.GetFile();
              orderTexture.CopyTo(glossFront.FullName, true);
              // A temporary copy of the texture is passed to the product's PostCompose before it
              // is masked, so the original texture file is never handed to it.
              orderLine.Product.PostCompose(orderLine, glossFront);
              CreateGlossPdf(glossFront.FullName, oc.GetDpiX(), "RDG_GLOSS", Color.FromArgb(133, 166, 177), glossPdf.FullName);
              copyList.Add(glossPdf.FullName, destination.FullName);
            }

            if (oc.ProducesWhite) {
              var destination = whiteDir.GetChildFile(string.Format(pdfName, "W"));
              var whiteFront = context.GetFile();
              var whitePdf = context.GetFile();
              fileOut.CopyTo(whiteFront.FullName, true);
              // Unlike the merged path, the white layer here covers only light pixels that lie
              // inside the product's print rect.
              CreateWhiteDecorationPdf(whiteFront.FullName, oc.GetDpiX(), "RDG_WHITE", Color.FromArgb(152, 145, 143), orderLine.Product.GetPostComposePrintRect(), whitePdf.FullName);
              copyList.Add(whitePdf.FullName, destination.FullName);
            }

            // A photo PDF is queued only when the page has a single order-line image that is not a
            // white decoration. A page without such an image produces no photo layer in this
            // branch.
            if (isPhotoOnTheWhite == false && orderLineImage != null) {
              var destination2 = dest.GetChildFile(string.Format(pdfName, "P"));
              var photoFront = context.GetFile();
              CreatePhotoPdf(fileOut.FullName, oc.GetDpiX(), photoFront.FullName);
              copyList.Add(photoFront.FullName, destination2.FullName);
            }
          }
        }

        foreach (var item in copyList) {
          // Copying with overwrite set to true replaces a file of the same name. The earlier check
          // has already required the folders to be empty.
          File.Copy(item.Key, item.Value, true);
        }
      }
    }


    /// <summary>
    /// Overlays the sorted pages that pass the predicate and have no single order-line image. The
    /// first page loaded becomes the canvas, and each later page is drawn at (0,0) on top of it, so
    /// the canvas keeps the first page's size. The result is rotated by the channel's angle and
    /// saved as PNG. If no page qualifies, nothing is saved and fileOut stays absent, which the
    /// caller tests with Exists.
    /// </summary>
    private void BuildOnePage(OrderLine orderLine, FileInfoEx fileOut, Predicate<OrderPage> apply) {
      Bitmap image = null;
      try {
        var oc = orderLine.OutputProfileChannel as WelsalioOutputProfileChannel;
        foreach (var page in orderLine.GetSortedPages()) {
          if (apply(page)) {
            var olim = page.GetSingleOrderLineImageInThisPage();
            if (olim == null) {
              var composedFile = page.Compose();
              if (image == null) {
                image = (Bitmap)Bitmap.FromFile(composedFile.FullName);
              } else {
                using (var img = Image.FromFile(composedFile.FullName)) {
                  using (var g = Graphics.FromImage(image)) {
                    // Passing the width and height draws the page at its pixel size, whatever DPI
                    // metadata it carries.
                    g.DrawImage(img, 0, 0, img.Width, img.Height);
                  }
                }
              }
            }
          }
        }
        if (image != null) {
          switch (oc.RotationAngle) {
            case 90 : image.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
            case 180 : image.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
            case 270 : image.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
          }
          image.Save(fileOut.FullName, System.Drawing.Imaging.ImageFormat.Png);
        }
      } finally {
        if (image != null) {
          // The canvas is disposed in the finally block so the bitmap and its source file are
          // released even when composing or saving throws.
          image.Dispose();
        }
      }
    }

    /// <summary>
    /// Builds a gloss spot layer from an image. Pixels listed in the color map are excluded, and
    /// every pixel that is still fully opaque afterwards becomes a rectangle in the spot color.
    /// </summary>
    private void CreateGlossPdf(
      string imagePath, 
      double dpi,
      string spotColorName,
      System.Drawing.Color spotColor, 
      string pathOut) {

      using (var context = new TemporaryContext()) {
        var temp = context.GetFile();

        var imageSize = ImagingUtils.GetImageSizeInPixel(imagePath);
        // The page is sized from pixels at the given dpi, with 72 points per inch. For example,
        // 3000 px at 300 dpi gives 720 pt, which is 10 in.
        var width = (float)(imageSize.Width * 72.0 / dpi);
        var height = (float)(imageSize.Height * 72.0 / dpi);
        var pageSize = new iTextSharp.text.Rectangle(width, height);
        using (var fs = new FileStream(pathOut, System.IO.FileMode.Create)) {
          using (var document = new iTextSharp.text.Document(pageSize)) {
            using (var writer = pdf.PdfWriter.GetInstance(document, fs)) {
              document.Open();
              var color = new pdf.PdfSpotColor(spotColorName, 1f, new iTextSharp.text.BaseColor(spotColor.R, spotColor.G, spotColor.B));
              var backContent = writer.DirectContentUnder;
              using (var gloss = (Bitmap)Bitmap.FromFile(imagePath)) {
                var dict = new Dictionary<System.Drawing.Color, System.Drawing.Color>();
                // These are six opaque near-white greys, RGB 250 to 255, added to the map so they
                // carry no gloss.
                for (var i = 250; i <= 255; i++) {
                  dict.Add(System.Drawing.Color.FromArgb(255, i, i, i), System.Drawing.Color.Transparent);
                }

                dict.Add(System.Drawing.Color.Transparent, System.Drawing.Color.Transparent);

                using (var result = ImagingUtils.ReplaceColors(gloss, dict, System.Drawing.Color.White)) {

                  // factorW and factorH are the size of one source pixel in points, so each mask
                  // pixel becomes one cell on the page.
                  var factorW = width / gloss.Width;
                  var factorH = height / gloss.Height;

                  for (var i = 0; i < result.Width; i++) {
                    for (var j = 0; j < result.Height; j++) {
                      if (result.GetPixel(i, j).A == 255) {
                        // Image rows run top-down while PDF y runs bottom-up, so the y value is
                        // taken from the page height.
                        backContent.Rectangle(
                          (i * factorW),
                          (height - (j * factorH)),
                          factorW,
                          factorH);
                      }
                    }
                  }
                  // All cells form one path, which is filled once at full tint of the spot color.
                  backContent.SetColorFill(color, 1.0f);
                  backContent.Fill();
                }
              }
              document.Close();
            }
          }
        }
      }
    }

    /// <summary>
    /// The image is scaled absolutely to the page size computed from dpi. Its printed size
    /// therefore follows the dpi passed in, not any resolution stored in the file.
    /// </summary>
    private void CreatePhotoPdf(string imagePath, double dpi, string pathOut) {
      var imageSize = ImagingUtils.GetImageSizeInPixel(imagePath);
      var width = (float)(imageSize.Width * 72.0 / dpi);
      var height = (float)(imageSize.Height * 72.0 / dpi);
      var pageSize = new iTextSharp.text.Rectangle(width, height);
      using (var fs = new FileStream(pathOut, System.IO.FileMode.Create)) {
        using (var document = new iTextSharp.text.Document(pageSize)) {
          using (var writer = pdf.PdfWriter.GetInstance(document, fs)) {
            document.Open();
            document.NewPage();
            var image = iTextSharp.text.Image.GetInstance(imagePath);
            image.SetAbsolutePosition(0, 0);
            image.SetDpi((int)dpi, (int)dpi);
            image.ScaleAbsoluteWidth(width);
            image.ScaleAbsoluteHeight(height);
            document.Add(image);
            document.Close();
          }
        }
      }
    }

    /// <summary>
    /// Builds a spot layer that covers the opaque area of an image. The function marks pixels with
    /// alpha 255, and only pixels that come out fully opaque add a cell. The page size uses the
    /// same pixels × 72 / dpi rule as the other PDFs.
    /// </summary>
    private void CreateTransparencyPdf(string imagePath, double dpi, string spotColorName, System.Drawing.Color spotColor, System.Windows.Rect spotColorRect, string pathOut) {
      var x = (float)(spotColorRect.X * 72.0 / dpi);
      var y = (float)(spotColorRect.Y * 72.0 / dpi);
      var w = (float)(spotColorRect.Width * 72.0 / dpi);
      var h = (float)(spotColorRect.Height * 72.0 / dpi);
      using (var context = new TemporaryContext()) {
        var temp = context.GetFile();
        var imageSize = ImagingUtils.GetImageSizeInPixel(imagePath);
        var width = (float) (imageSize.Width*72.0/dpi);
        var height = (float) (imageSize.Height*72.0/dpi);
        var rect = new Rect(x, height - y - h, w, h);
        rect.Inflate(-2, -2);
        var pageSize = new iTextSharp.text.Rectangle(width, height);

        using (var fs = new FileStream(pathOut, FileMode.Create)) {
          using (var document = new iTextSharp.text.Document(pageSize)) {
            using (var writer = pdf.PdfWriter.GetInstance(document, fs)) {
              document.Open();
              var color = new pdf.PdfSpotColor(spotColorName, 1f, new iTextSharp.text.BaseColor(spotColor.R, spotColor.G, spotColor.B));
              var backContent = writer.DirectContentUnder;
              using (var image = (Bitmap) Bitmap.FromFile(imagePath)) {
                var dict = new Dictionary<System.Drawing.Color, Func<System.Drawing.Color, bool>>();
                dict.Add(Color.White, delegate(System.Drawing.Color pixel) { return pixel.A == 255; });
                using (var result = ImagingUtils.ReplaceColorsByFunctions(image, dict, Color.Transparent)) {
                  var factorW = width / image.Width;
                  var factorH = height / image.Height;
                  for (int i = 0; i < result.Width; i++) {
                    for (int j = 0; j < result.Height; j++) {
                      if (result.GetPixel(i, j).A == 255) {
                        backContent.Rectangle(
                          (i*factorW),
                          (height - (j*factorH)),
                          factorW,
                          factorH);
                      }
                    }
                  }
                  backContent.SetColorFill(color, 1.0f);
                  backContent.Fill();
                }
              }
              document.Close();
            }
          }
        }
      }
    }

    /// <summary>
    /// Fills a single spot-color rectangle over spotColorRect, converted from pixels to points with
    /// y measured from the top. For example, at 300 dpi with a 3000 px high image, a rect at (300,
    /// 300) sized 600 × 600 px becomes x = 72, y = 504, 144 × 144 pt.
    /// </summary>
    private void CreateWhiteBackgroundPdf(int widthInPixels, int heightInPixels, double dpi, string spotColorName, System.Drawing.Color spotColor, System.Windows.Rect spotColorRect, string pathOut) {
      var x = (float)(spotColorRect.X * 72.0 / dpi);
      var y = (float)(spotColorRect.Y * 72.0 / dpi);
      var w = (float)(spotColorRect.Width * 72.0 / dpi);
      var h = (float)(spotColorRect.Height * 72.0 / dpi);
      var width = (float)(widthInPixels * 72 / dpi);
      var height = (float)(heightInPixels * 72 / dpi);
      var size = new iTextSharp.text.Rectangle(width, height);
      using (var fs = new FileStream(pathOut, FileMode.Create)) {
        using (var document = new iTextSharp.text.Document(size)) {
          using (var writer = pdf.PdfWriter.GetInstance(document, fs)) {
            document.Open();
            var color = new pdf.PdfSpotColor(spotColorName, 1f, new iTextSharp.text.BaseColor(spotColor.R, spotColor.G, spotColor.B));
            var backContent = writer.DirectContentUnder;
            backContent.Rectangle(x, height - y - h, w, h);
            backContent.SetColorFill(color, 1.0f);
            backContent.Fill();
            document.Close();
          }
        }
      }
    }

    /// <summary>
    /// Builds a white spot layer from the light parts of an image, limited to the print rect. A
    /// cell is drawn only for pixels that the threshold function marks and whose cell lies wholly
    /// inside the shrunken rect.
    /// </summary>
    private void CreateWhiteDecorationPdf(string imagePath, double dpi, string spotColorName, System.Drawing.Color spotColor, System.Windows.Rect spotColorRect, string pathOut) {
      var x = (float)(spotColorRect.X * 72.0 / dpi);
      var y = (float)(spotColorRect.Y * 72.0 / dpi);
      var w = (float)(spotColorRect.Width * 72.0 / dpi);
      var h = (float)(spotColorRect.Height * 72.0 / dpi);
      using (var context = new TemporaryContext()) {
        var temp = context.GetFile();
        var imageSize = ImagingUtils.GetImageSizeInPixel(imagePath);
        var width = (float)(imageSize.Width * 72.0 / dpi);
        var height = (float)(imageSize.Height * 72.0 / dpi);
        // The rect is converted to points and flipped to PDF coordinates. Inflate(-2, -2) then
        // pulls each edge in by 2 pt. For example, (72, 504, 144, 144) becomes (74, 506, 140,
        // 140).
        var rect = new Rect(x, height-y-h, w, h);
        rect.Inflate(-2, -2);
        var pageSize = new iTextSharp.text.Rectangle(width, height);

        using (var fs = new FileStream(pathOut, FileMode.Create)) {
          using (var document = new iTextSharp.text.Document(pageSize)) {
            using (var writer = pdf.PdfWriter.GetInstance(document, fs)) {
              document.Open();
              var color = new pdf.PdfSpotColor(spotColorName, 1f, new iTextSharp.text.BaseColor(spotColor.R, spotColor.G, spotColor.B));
              var backContent = writer.DirectContentUnder;
              using (var image = (Bitmap)Bitmap.FromFile(imagePath)) {
                var dict = new Dictionary<System.Drawing.Color, Func<System.Drawing.Color, bool>>();

                var limit = 165;
                dict.Add(System.Drawing.Color.White, delegate(System.Drawing.Color pixel) {
                  // A pixel counts as light only when R, G and B are all above 165. For example,
                  // (200, 180, 170) qualifies, while (200, 160, 200) does not.
                  return pixel.R > limit && pixel.G > limit && pixel.B > limit;
                });

                using (var result = ImagingUtils.ReplaceColorsByFunctions(image, dict, Color.Transparent)) {

                  var factorW = width / image.Width;
                  var factorH = height / image.Height;

                  for (int i = 0; i < result.Width; i++) {
                    for (int j = 0; j < result.Height; j++) {
                      var col = result.GetPixel(i, j);
                      if (col.A == 255) {
                        // Contains needs the whole cell inside the rect. Cells on the border that
                        // fall partly outside are dropped, which leaves a margin along the rect's
                        // edges.
                        if (rect.Contains(new Rect(i*factorW, height - j * factorH, factorW,factorH))) {
                          backContent.Rectangle(
                            (i*factorW),
                            (height - (j*factorH)),
                            factorW,
                            factorH);
                        }
                      }
                    }
                  }
                  backContent.SetColorFill(color, 1.0f);
                  backContent.Fill();
                }
              }
              document.Close();
            }
          }
        }
      }

    }
  }
}
