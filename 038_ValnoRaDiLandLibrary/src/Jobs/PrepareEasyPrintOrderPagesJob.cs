/*
 * Builds the printable page layouts for an order line. It creates one fixed-size canvas per gadget
 * page and places the order line's images into the gadget's boxes on their pages. It then layers
 * background and foreground PNGs, found by file name in the easy-print directory, on each canvas.
 * Each canvas is wrapped in a Viewbox, serialized to XAML and appended to the order line as a new
 * OrderPage. The images are copied at construction and sorted by Position at the start of
 * OnExecute, so the n-th box in BoxInfoO receives the n-th image in Position order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;
using Com.Calmelio;
using Stretch = System.Windows.Media.Stretch;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class PrepareEasyPrintOrderPagesJob : Job
    {
        #region Fields (4) 

        private readonly Gadget gadget;
        /// <summary>
        /// Holds a separate list built from orderLine.Images, so sorting it in SortImages does not
        /// reorder the order line's own collection.
        /// </summary>
        private readonly List<OrderLineImage> images;
        private readonly OrderLine orderLine;
        private readonly Product product;

        #endregion Fields 

        #region Constructors (1) 

        public PrepareEasyPrintOrderPagesJob(Product product, Gadget gadget, OrderLine orderLine)
        {
            this.product = product;
            this.gadget = gadget;
            this.orderLine = orderLine;

            images = new List<OrderLineImage>(orderLine.Images);

            Logger = LogManager.GetLogger(this, LoggerInformation.Standard);
        }

        #endregion Constructors 

        #region Methods (9) 

        // Protected Methods (1) 

        protected override void OnExecute()
        {
            // Sorting must happen before the box loop, because that loop picks images by a running
            // counter; the order of boxes and the Position order together decide which image lands
            // in which box.
            SortImages();

            var canvasList = new List<System.Windows.Controls.Canvas>();

            // Creates one 780x340 canvas per page in gadget.Pagine, stored at index page minus
            // one.
            for (int p = 0; p < gadget.Pagine; p++)
            {
                var canvas = new System.Windows.Controls.Canvas
                {
                    Width = 780,
                    Height = 340
                };

                canvasList.Add(canvas);
            }

            int imageNumber = 0;
            int numberOfImages = gadget.BoxInfoO.Count;

            
            foreach (BoxInfo box in gadget.BoxInfoO)
            {
                // The image is chosen by counter, not by any field of the box, so the third box
                // (imageNumber 2) receives the image with the third-smallest Position.
                OrderLineImage image = images[imageNumber];
                var rect = box.AntRect;
                // Converts the box's AntRect into a WPF Rect, whose Top, Left, Width and Height
                // then set the control's canvas position and size.
                var windowsRect = new System.Windows.Rect(rect.Left, rect.Top, rect.Width, rect.Height);
                var pageImageControl = new PageImageControl
                {
                    ItemId = imageNumber.ToString(),
                    ImageRefId = Convert.ToString(image.GlobalUniqueId),
                    PageImageSource = PageImageSource.Default,
                    Stretch = Stretch.UniformToFill,
                    Height = windowsRect.Height,
                    Width = windowsRect.Width
                };

                // BoxInfo.Page is 1-based, so a box on page 1 goes onto canvasList[0].
                var canvas = canvasList[box.Page - 1];

                System.Windows.Controls.Canvas.SetTop(pageImageControl, windowsRect.Top);
                System.Windows.Controls.Canvas.SetLeft(pageImageControl, windowsRect.Left);
                // Z-index 2 places the order image above the background layers (1) and below the
                // foreground overlays (3) that AddPreviewImages adds later.
                System.Windows.Controls.Panel.SetZIndex(pageImageControl, EasyPrintZIndexes.Image);

                canvas.Children.Add(pageImageControl);

                // The counter is incremented before CenterImagePosition runs, so position lookups
                // use a 1-based image number: the first box asks for number 1.
                imageNumber++;

                // n is the number of distinct page numbers among the boxes. It equals the box
                // count only when no two boxes share a page; for example, three boxes on pages 1,
                // 2 and 3 give n = 3. In that case, CenterImagePosition may replace the box
                // placement with a stored position.
                int n=gadget.BoxInfoO.Select(x => x.Page).Distinct().Count() ;
                if (n == gadget.BoxInfoO.Count)
                {
                    //è prodotto non easyprint
                    //non ha i layout grafici
                    //va centrata l'immagine
                    CenterImagePosition(pageImageControl, imageNumber, windowsRect);
                }
            }

            // Counts from zero: the first page gets FileName "Pagina_0" and Position 0, while
            // GetImages adds one when it looks up files.
            int pageNumber = 0;

            foreach (var canvas in canvasList)
            {
                // The layers are added after the order images. Stacking still follows the
                // z-indexes set on each control, not the order in which the controls were added.
                AddPreviewImages(canvas, pageNumber);

                var orderPage = new OrderPage(orderLine.Session)
                                    {
                                        FileName = "Pagina_" + pageNumber,
                                        Position = pageNumber
                                    };

                pageNumber++;

                // The Viewbox scales the fixed 780x340 canvas to whatever space the layout is
                // later shown in.
                var side1Panel = new System.Windows.Controls.Viewbox {Child = canvas};

                // The whole visual tree, including the order images, is stored as a XAML string on
                // the page.
                orderPage.Layout = XamlUtils.ConvertObjectToString(side1Panel);

                orderLine.Pages.Add(orderPage);
            }
        }

        // Private Methods (8) 

        private void AddImages(System.Windows.Controls.Canvas canvas, List<FileInfoEx> files, int zIndex)
        {
            // Each file becomes a control that covers the whole canvas. It gets a new Guid as
            // ItemId, the file name as ImageRefId and the EasyPrint source. All files in one call
            // share the same z-index, so among them the one added later draws on top.
            foreach (var file in files)
            {
                var pageImageControl = new PageImageControl
                {
                    ItemId = Guid.NewGuid().ToString(),
                    ImageRefId = Convert.ToString(file.Name),
                    PageImageSource = PageImageSource.EasyPrint,
                    Stretch = Stretch.UniformToFill,
                    Height = canvas.Height,
                    Width = canvas.Width
                };

                System.Windows.Controls.Panel.SetZIndex(pageImageControl, zIndex);

                canvas.Children.Add(pageImageControl);
            }
        }

        /// <summary>
        /// Adds four groups of layer files for the page. The §fo and §fg groups go under the order
        /// images, and the §mg and §mo groups go over them. An empty group adds nothing.
        /// </summary>
        private void AddPreviewImages(System.Windows.Controls.Canvas canvas, int pageNumber)
        {
            AddImages(canvas, GetImages(gadget.Nome, orderLine.EasyPrintColor, orderLine.EasyPrintGraphics, "§fo", pageNumber),
                      EasyPrintZIndexes.Background);

            AddImages(canvas, GetImages(gadget.Nome, orderLine.EasyPrintColor, orderLine.EasyPrintGraphics, "§fg", pageNumber),
                      EasyPrintZIndexes.Background);

            AddImages(canvas, GetImages(gadget.Nome, orderLine.EasyPrintColor, orderLine.EasyPrintGraphics, "§mg", pageNumber),
                      EasyPrintZIndexes.Foreground);

            AddImages(canvas, GetImages(gadget.Nome, orderLine.EasyPrintColor, orderLine.EasyPrintGraphics, "§mo", pageNumber),
                      EasyPrintZIndexes.Foreground);
        }

        private void CenterImagePosition(PageImageControl c, int imageNumber, System.Windows.Rect rect)
        {
            // With no EasyPrintGraphics set, the control keeps the size and position taken from
            // its box.
            if (!string.IsNullOrEmpty(orderLine.EasyPrintGraphics))
            {
                var easyPrintImagePosition =
                            DomainHelper.GetEasyPrintImagePosition(gadget.Nome,
                                                                    orderLine.EasyPrintGraphics, imageNumber);

                // An empty result from DomainHelper also leaves the box placement unchanged.
                // Otherwise the control's position and size are both overwritten.
                if (!easyPrintImagePosition.IsEmpty)
                {
                    System.Windows.Controls.Canvas.SetTop(c, easyPrintImagePosition.Y);
                    System.Windows.Controls.Canvas.SetLeft(c, easyPrintImagePosition.X);
                    c.Width = easyPrintImagePosition.Width;
                    c.Height = easyPrintImagePosition.Height;
                }
            }
        }

        /// <summary>
        /// Tries 2 x 2 x 2 = 8 file-name variants, with verso in the outer loop, then colour, then
        /// graphics. It returns every variant that exists, in that order. For example, with colore
        /// "red" and grafica "g1" it tries the plain name first, then the name with "_g1", then
        /// with "-red", and so on.
        /// </summary>
        private List<FileInfoEx> GetImages(string nome, string colore, string grafica, string tipo, int pagina)
        {
            var images = new List<FileInfoEx>();

            var versoCollection = new List<string> {string.Empty, "=o"};
            var coloreCollection = new List<string> {string.Empty, string.Concat("-", colore)};
            var graficaCollection = new List<string> {string.Empty, string.Concat("_", grafica)};

            foreach (string verso in versoCollection)
            {
                foreach (string colore1 in coloreCollection)
                {
                    foreach (string grafica1 in graficaCollection)
                    {
                        // pagina + 1 turns the zero-based page number into the 1-based number used
                        // in file names.
                        FileInfoEx fileInfo = GetSingleImage(nome, verso, colore1, grafica1, tipo, pagina + 1);

                        if (fileInfo != null)
                        {
                            images.Add(fileInfo);
                        }
                    }
                }
            }

            return images;
        }

        private FileInfoEx GetOverlay(int pageNumber)
        {
            var easylist = GetImages(gadget.Nome, orderLine.EasyPrintColor, orderLine.EasyPrintGraphics, "§mg",
                                     pageNumber);

            return easylist.FirstOrDefault();
        }

        /// <summary>
        /// The name is a plain concatenation: nome, verso, colore, grafica, tipo, the page number
        /// and ".png". Returning null for a missing file lets GetImages skip that variant.
        /// </summary>
        private FileInfoEx GetSingleImage(string nome, string verso, string colore, string grafica, string tipo, int pagina)
        {
            var directory = DiLandRepository.Current.EasyPrintDirectory;
            string fileName = string.Concat(nome, verso, colore, grafica, tipo,
                                            pagina, ".png");

            var fileInfo = directory.GetChildFile(fileName);

            if (!fileInfo.Exists)
            {
                return null;
            }

            return fileInfo;
        }

        private void SetCrop(PageImageControl c, OrderLineImage image, bool useCoverAutoCrop)
        {
            if (image.ApplyCrop && image.CropWidth > 0 && image.CropHeight > 0)
            {
                var innerRect = SizeUtils.GetInnerRect(new System.Windows.Rect(0, 0, image.CropWidth, image.CropHeight),
                                                       new Size(c.Width, c.Height));

                c.CropX = innerRect.X;
                c.CropY = innerRect.Y;
                c.CropWidth = innerRect.Width;
                c.CropHeight = innerRect.Height;
                c.CropOriginalWidth = image.CropWidth;
                c.CropOriginalHeight = image.CropHeight;
            }
            else
            {
                var innerRect = SizeUtils.GetInnerRect(new System.Windows.Rect(0, 0, image.Width, image.Height),
                                                       new Size(
                                                           c.Width,
                                                           c.Height));

                c.CropX = innerRect.X;
                c.CropY = innerRect.Y;
                c.CropWidth = innerRect.Width;
                c.CropHeight = innerRect.Height;
                c.CropOriginalWidth = image.Width;
                c.CropOriginalHeight = image.Height;
            }

            if (useCoverAutoCrop && image.IsVertical)
            {
                //dall'analisi fatta troviamo che 20 px nelle foto verticali di base 
                //corrispondono a 50px di una foto 9x9 per cui crop=20*0.2/0.5
                //perchè ora il crop è calcolato come se fosse sempre una foto 9x9

                c.CropY = Convert.ToInt32((c.CropY * 0.2) / 0.5);
            }
        }

        private void SortImages()
        {
            // Orders the images by ascending Position, so the image with the lowest Position is
            // used for the first box.
            images.Sort((a, b) => a.Position - b.Position);
        }

        #endregion Methods 

        #region Nested Classes (1) 

        /// <summary>
        /// The stacking order is Background (1) under Image (2) under Foreground (3).
        /// </summary>
        private static class EasyPrintZIndexes
        {
            #region Constants (3) 

            public const int Background = 1;
            public const int Foreground = 3;
            public const int Image = 2;

            #endregion Constants 
        }

        #endregion Nested Classes 
    }
}
