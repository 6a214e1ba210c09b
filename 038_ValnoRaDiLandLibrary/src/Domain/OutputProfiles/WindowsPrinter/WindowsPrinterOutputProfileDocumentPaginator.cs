/*
 * Adapts a list of order pages for WPF printing, one printed page per order page, each filling the
 * printer's imageable area. GetPage composes the page image, rotates it to match the area's
 * orientation and renders it through an Image element with UniformToFill, so the image covers the
 * whole area and may extend past it on one side. Only the most recently returned page is held, and
 * it is disposed when the next page is requested.
 */
using System.Collections.Generic;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;


namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.WindowsPrinter
{
    internal class WindowsPrinterOutputProfileDocumentPaginator : DocumentPaginator
    {
        #region Fields

        /// <summary>
        /// Printer capabilities; the page size and the placement of each page come from its
        /// imageable area.
        /// </summary>
        private readonly PrintCapabilities capabilities;

        private readonly IList<OrderPage> pagesToPrint;

        /// <summary>
        /// Held so the previous page can be disposed when GetPage is next called.
        /// </summary>
        private DocumentPage lastLoadedPage;

        #endregion


        #region Constructors and other methods

        public WindowsPrinterOutputProfileDocumentPaginator(IList<OrderPage> pagesToPrint, PrintCapabilities capabilities)
        {
            this.pagesToPrint = pagesToPrint;
            this.capabilities = capabilities;
        }

        #endregion


        #region Properties and indexers

        public override bool IsPageCountValid
        {
            get
            {
                // The count is known up front from the list, so pagination is always complete.
                return true;
            }
        }

        public override int PageCount
        {
            get
            {
                return this.pagesToPrint.Count;
            }
        }

        public override Size PageSize
        {
            get
            {
                return new Size(this.capabilities.PageImageableArea.ExtentWidth, this.capabilities.PageImageableArea.ExtentHeight);
            }
            set
            {
                // The size is fixed by the printer's imageable area, so setting it throws.
                throw new System.InvalidOperationException();
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get
            {
                return null;
            }
        }

        #endregion


        #region Public methods

        public override DocumentPage GetPage(int pageNumber)
        {
            if (this.lastLoadedPage != null)
            {
                this.lastLoadedPage.Dispose();
            }

            // pageNumber is a zero-based index into the list; out-of-range values throw from the
            // list indexer.
            var page = this.pagesToPrint[pageNumber];
            var file = page.Compose();

            using (var image = ImagingUtils.OpenImage(file.FullName))
            {
                var pageSize = new Size(this.capabilities.PageImageableArea.ExtentWidth, this.capabilities.PageImageableArea.ExtentHeight);
                // When the helper reports differing orientations, a landscape image on a portrait
                // area, such as 3000x2000 pixels, is turned 90 degrees before rendering.
                if (!SizeUtils.HaveSameOrientations(new Size(image.PixelWidth, image.PixelHeight), pageSize))
                {
                    image.Rotate(90);
                }

                var wpfImage = new Image();
                RenderOptions.SetBitmapScalingMode(wpfImage, BitmapScalingMode.HighQuality);

                BitmapSource source = image.BitmapSource;
                wpfImage.BeginInit();
                wpfImage.Source = source;
                wpfImage.Stretch = Stretch.UniformToFill;
                wpfImage.HorizontalAlignment = HorizontalAlignment.Center;
                wpfImage.VerticalAlignment = VerticalAlignment.Center;
                wpfImage.EndInit();

                // The element is never placed in a window, so Measure, Arrange at the area's
                // origin and UpdateLayout give it its final layout before it becomes a
                // DocumentPage.
                wpfImage.Measure(pageSize);
                wpfImage.Arrange(new Rect(new Point(this.capabilities.PageImageableArea.OriginWidth, this.capabilities.PageImageableArea.OriginHeight), pageSize));
                wpfImage.UpdateLayout();

                var documentPage = new DocumentPage(wpfImage);
                this.lastLoadedPage = documentPage;
                return documentPage;
            }
        }

        #endregion
    }

}
