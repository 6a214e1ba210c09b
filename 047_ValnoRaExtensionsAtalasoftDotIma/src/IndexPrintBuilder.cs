/*
 * Builds index print pages: a grid of thumbnails of the caller's image files under a header box
 * that shows an optional logo, an optional caption, order details and the page count. Each page is
 * saved as a JPEG temp file. The caller sets layout, fonts and colours, fills Files and optionally
 * FileNames, then calls BuildIndexPrints. That call sizes the header and the grid, writes a temp
 * JPEG thumbnail per file, and draws the pages in turn while one shared image counter moves
 * through the files. Thumbnail files are removed at the end of the build, but the page files
 * listed in IndexPrints stay on disk until DeleteIndexPrints is called.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;

namespace ValnoRa.Extensions.Atalasoft.DotImage
{
    /// <summary>
    /// This clas helps to create index print. Pages are created and return as JPEGs
    /// </summary>
    public class IndexPrintBuilder
    {
		#region " Enums "
		/// <summary>
		/// Chooses the text under each thumbnail: None draws none, Progressive the 1-based position
		/// in Files, and FileName the matching FileNames entry or the name part of the path.
		/// </summary>
		public enum IndexPrintCaptionType
		{
			None,
			Progressive,
			FileName
		}
		#endregion

        #region " Private Vars "
        /// <summary>
        /// Optional first header line; when CommonHelper.IsValidString rejects it, the header shows
        /// only the order detail line.
        /// </summary>
        private string caption;
        private string orderNumber;
        private DateTime orderDate;
        private string customerName;
        /// <summary>
        /// Gap in pixels between the page edge and the header box and grid, on all four sides.
        /// </summary>
        private int pageMargin;
        /// <summary>
        /// Gap in pixels between neighbouring grid cells, and also between the header box and the
        /// grid.
        /// </summary>
        private int imageDistance;
        private int headerBoxMargin;
        /// <summary>
        /// Width is the number of columns and Height the number of rows per page; both divide the
        /// working area and the file count, so neither may be zero.
        /// </summary>
        private Size colsAndRows;
        private Font headerBoxFont;
        private Font imageCaptionFont;
        private string logoPath;
        private Size pageSize;
        /// <summary>
        /// When not Size.Empty, each thumbnail's target size comes from CommonHelper.GetInnerSize
        /// with this as the first argument; otherwise each thumbnail targets the full cell.
        /// </summary>
        private Size singleImageProp;
        /// <summary>
        /// Passed unchanged to DotImageHelper.PrepareImage for every thumbnail.
        /// </summary>
        private bool fillImages;
        private Color backColor;
        private Color headerBoxTextColor;
        private Color headerBoxFillColor;
        private Color headerBoxRectColor;
        private Color imageRectColor;
        private Color imageCaptionTextColor;
        private Color imageCaptionFillColor;
        private Color imageCaptionRectColor;
        private IndexPrintCaptionType captionType;

		/// <summary>
		/// Source image paths; their order sets the grid order and the Progressive numbers.
		/// </summary>
		private ArrayList files;
		/// <summary>
		/// Optional captions at the same index as files; used for FileName captions only when it
		/// holds any entries.
		/// </summary>
		private ArrayList fileNames;
        /// <summary>
        /// Temp JPEG paths of the drawn pages in page order; each build appends to it.
        /// </summary>
        private ArrayList indexPrints;
        /// <summary>
        /// Set before any page is drawn, because DrawHeader prints it on every page.
        /// </summary>
        private int pageCount;
        /// <summary>
        /// Page coordinates worked out once per build and shared by DrawHeader and DrawPage.
        /// </summary>
        private Rectangle headerBoxRect;
        private Rectangle workingRect;
        /// <summary>
        /// Temp thumbnail paths at the same index as files; built and deleted within one
        /// BuildIndexPrints call.
        /// </summary>
        private ArrayList thumbs;
        /// <summary>
        /// Loaded only for the length of one build and disposed in its finally block.
        /// </summary>
        private AtalaImage logoImage;
        /// <summary>
        /// Cell size from the grid layout, used as the upper bound for thumbnails.
        /// </summary>
        private Size singleImageSize;
        /// <summary>
        /// Largest thumbnail width and height actually produced; DrawPage steps the grid by it and
        /// DrawSingleImage centres within it.
        /// </summary>
        private Size maxSingleImageSize;
        #endregion

        #region " Create "
        /// <summary>
        /// Starts with empty lists, a 4x5 grid and black on white, which the caller may change before BuildIndexPrints.
        /// </summary>
        public IndexPrintBuilder()
        {
            files = new ArrayList();
            fileNames = new ArrayList();
            indexPrints = new ArrayList();
            thumbs = new ArrayList();
            pageMargin = 40;
            imageDistance = 20;
            headerBoxMargin = 10;
            colsAndRows = new Size(4, 5);
            headerBoxFont = new Font("Arial", 24);
            imageCaptionFont = new Font("Arial", 12);
            backColor = Color.White;
            headerBoxTextColor = Color.Black;
            headerBoxFillColor = Color.White;
            headerBoxRectColor = Color.Black;
            imageRectColor = Color.Black;
            imageCaptionTextColor = Color.Black;
            imageCaptionFillColor = Color.White;
            imageCaptionRectColor = Color.Black;
        }
        #endregion

        #region " Public Props "
        public string Caption 
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }

        public string OrderNumber 
        {
            get
            {
                return orderNumber;
            }
            set
            {
                orderNumber = value;
            }
        }

        public DateTime OrderDate
        {
            get
            {
                return orderDate;
            }
            set
            {
                orderDate = value;
            }
        }

        public string CustomerName 
        {
            get
            {
                return customerName;
            }
            set
            {
                customerName = value;
            }
        }

        public int PageMargin
        {
            get
            {
                return pageMargin;
            }
            set
            {
                pageMargin = value;
            }
        }

        public int ImageDistance
        {
            get
            {
                return imageDistance;
            }
            set
            {
                imageDistance = value;
            }
        }

        public int HeaderBoxMargin
        {
            get
            {
                return headerBoxMargin;
            }
            set
            {
                headerBoxMargin = value;
            }
        }

        public Size ColsAndRows
        {
            get
            {
                return colsAndRows;
            }
            set
            {
                colsAndRows = value;
            }
        }

        public Font HeaderBoxFont 
        {
            get
            {
                return headerBoxFont;
            }
            set
            {
                headerBoxFont = value;
            }
        }

        public Font ImageCaptionFont
        {
            get
            {
                return imageCaptionFont;
            }
            set
            {
                imageCaptionFont = value;
            }
        }

        public string LogoPath
        {
            get
            {
                return logoPath;
            }
            set
            {
                logoPath = value;
            }
        }

        /// <summary>
        /// Each page image is created at this pixel size; it starts as 0 by 0, so it has to be set
        /// before BuildIndexPrints.
        /// </summary>
        public Size PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                pageSize = value;
            }
        }

        public Size SingleImageProp
        {
            get
            {
                return singleImageProp;
            }
            set
            {
                singleImageProp = value;
            }
        }
		
        public bool FillImages
        {
            get
            {
                return fillImages;
            }
            set
            {
                fillImages = value;
            }
        }

        public Color BackColor
        {
            get
            {
                return backColor;
            }
            set
            {
                backColor = value;
            }
        }

        public Color HeaderBoxTextColor
        {
            get
            {
                return headerBoxTextColor;
            }
            set
            {
                headerBoxTextColor = value;
            }
        }

        public Color HeaderBoxFillColor
        {
            get
            {
                return headerBoxFillColor;
            }
            set
            {
                headerBoxFillColor = value;
            }
        }

        public Color HeaderBoxRectColor
        {
            get
            {
                return headerBoxRectColor;
            }
            set
            {
                headerBoxRectColor = value;
            }
        }

        public Color ImageRectColor
        {
            get
            {
                return imageRectColor;
            }
            set
            {
                imageRectColor = value;
            }
        }

        public Color ImageCaptionTextColor
        {
            get
            {
                return imageCaptionTextColor;
            }
            set
            {
                imageCaptionTextColor = value;
            }
        }
        
		public Color ImageCaptionFillColor
        {
            get
            {
                return imageCaptionFillColor;
            }
            set
            {
                imageCaptionFillColor = value;
            }
        }

        public Color ImageCaptionRectColor
        {
            get
            {
                return imageCaptionRectColor;
            }
            set
            {
                imageCaptionRectColor = value;
            }
        }

        public IndexPrintCaptionType CaptionType 
        {
            get 
            {
                return captionType;
            }
            set
            {
                captionType = value;
            }
        }

        /// <summary>
        /// The actual image files
        /// </summary>
        public ArrayList Files
        {
            // Callers add path strings here; the build casts each entry to string, so any other
            // element type throws InvalidCastException.
            get
            {
                return files;
            }
        }

        /// <summary>
        /// The original file names
        /// </summary>
        public ArrayList FileNames
        {
            // When not empty, it needs an entry for every file in the same order, because
            // GetImageCaption reads it by file index.
            get
            {
                return fileNames;
            }
        }

        /// <summary>
        /// Filled by BuildIndexPrints; DeleteIndexPrints removes the files but leaves their paths
        /// in this list.
        /// </summary>
        public ArrayList IndexPrints
        {
            get
            {
                return indexPrints;
            }
        }
        #endregion

        #region " Private Methods "

        /// <summary>
        /// Gives the size handed to PrepareImage: with SingleImageProp set,
        /// CommonHelper.GetInnerSize of the two sizes; otherwise maxSize, the cell size. Both
        /// inputs are fixed for a build, so every file gets the same target.
        /// </summary>
        private Size GetDefaultSingleImageSize(Size origSize, Size maxSize)
        {
            if (singleImageProp != Size.Empty)
            {
                return ValnoRa.Common.CommonHelper.GetInnerSize(origSize, maxSize);
            }
            else
            {
                return maxSize;
            }
        }

        /// <summary>
        /// Load and create thumbnails for each file, and return a rectangle that will contain any thumbnail
        /// </summary>
        /// <returns>The size of the largest thumb as rectangle</returns>
        private Size LoadThumbsAndGetSingleImageSize(Size maxSingleImageSize)
        {
            // Running maxima over all thumbnails; if no file loads they stay 0 and the method
            // returns 0 by 0.
            int maxHeight = 0;
            int maxWidth = 0;
            Size defaultSingleImageSize = GetDefaultSingleImageSize(this.singleImageProp, maxSingleImageSize);

            foreach (string path in files)
            {
                //create empty image
                string newImagePath = System.IO.Path.GetTempFileName();
                // Path.GetTempFileName has already created an empty file, so this path exists on
                // disk even if loading or saving below fails.
                try
                {
                    // Each resampled image is disposed as soon as it is saved, so only one is held
                    // in memory at a time.
                    using (AtalaImage resampled = DotImageHelper.PrepareImage(path, defaultSingleImageSize.Width, defaultSingleImageSize.Height, fillImages, true))
                    {
                        if (resampled.Height > maxHeight)
                        {
                            maxHeight = resampled.Height;
                        }
                        if (resampled.Width > maxWidth)
                        {
                            maxWidth = resampled.Width;
                        }
                        //add thumbed file to the list
                        resampled.Save(newImagePath, new JpegEncoder(), null);
                    }
                }
                catch 
                {
                }
                finally 
                {
                    // Adding in finally keeps thumbs at the same index as files even for a file
                    // that failed, which DrawPage relies on when it reads thumbs[imageNo].
                    thumbs.Add(newImagePath);  
                }
            }

            //makes sense only if we use a fix size image
            return new Size(maxWidth, maxHeight);
        }
        
        /// <summary>
        /// Draw the header box of the page
        /// </summary>
        /// <param name="g"></param>
        private void DrawHeader(Graphics g, int pageNo)
        {
            //first draw empty rectangle as a background
            using (Brush headerBoxBrush = new SolidBrush(headerBoxFillColor))
            {
                // The box is filled first so that the border and text are drawn over it.
                g.FillRectangle(headerBoxBrush, headerBoxRect);
            }

            //draw border around
            using (Pen headerBoxRectPen = new Pen(headerBoxRectColor))
            {
                g.DrawRectangle(headerBoxRectPen, headerBoxRect);
            }

            //create workingheaderRect
            Rectangle workingheaderRect = new Rectangle(headerBoxRect.X + headerBoxMargin,
                headerBoxRect.Y + headerBoxMargin,
                headerBoxRect.Width - headerBoxMargin * 2,
                headerBoxRect.Height - headerBoxMargin * 2);

            //if logo is availabe the draw
            if (logoImage != null)
            {
                // The logo sits headerBoxMargin in from the left and is centred vertically; e.g.
                // box Y 40 and height 100 with a 60-high logo gives a top of 40 + 50 - 30 = 60.
                Rectangle logoRect = new Rectangle(headerBoxRect.X + headerBoxMargin,
                    headerBoxRect.Y + headerBoxRect.Height / 2 - logoImage.Height / 2,
                    logoImage.Width, logoImage.Height);

                logoImage.Draw(g, logoRect);

                //reduce header box text margin
                int deltaLeft = logoRect.Width + headerBoxMargin;
                // The text area moves right past the logo plus one margin and narrows by the same
                // amount, because the logo is drawn at its own pixel size.
                workingheaderRect.X += deltaLeft;
                workingheaderRect.Width = workingheaderRect.Width - deltaLeft;
            }

            //текст заголовка
            string captionText = string.Format("Foglio {0} di {1}", pageNo + 1, pageCount);
            //текст дополнительной информации (о заказчике и заказе)
            string additionalText = "Sig. {0}  -  #{1}  -  {2}  -  {3}";
            // Fills the detail line with the customer, the order number, the order date in the
            // current culture's short date format, and the page text, in which the 0-based pageNo
            // is shown as pageNo + 1 out of pageCount.
            additionalText = string.Format(additionalText, this.customerName, this.orderNumber, this.orderDate.ToString("d"), captionText);

            using (Brush brush = new SolidBrush(this.headerBoxTextColor))
            {
                // The text is left-aligned and vertically centred in the area beside the logo.
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Center;

                // The caption, when present, goes on its own line above the detail line;
                // BuildIndexPrints sizes the header for two lines of the header font.
                string text = ValnoRa.Common.CommonHelper.IsValidString(caption) ? ((caption + Environment.NewLine) + additionalText) : additionalText;

                g.DrawString(text, this.headerBoxFont, brush, workingheaderRect, format);
            }
        }

        /// <summary>
        /// Draws a single page with given images
        /// </summary>
        /// <param name="imageNo">Actual image number</param>
        private void DrawPage(ref int imageNo, int pageNo)
        {
            // A new 24-bit page of PageSize pixels is made on each call and disposed once it has
            // been saved to disk.
            using (AtalaImage page = new AtalaImage(pageSize.Width, pageSize.Height, PixelFormat.Pixel24bppBgr))
            {
                Graphics g = page.GetGraphics();
                //page background
                g.Clear(this.backColor);

                //header
                this.DrawHeader(g, pageNo);

                //images
                int x = workingRect.Left;
                // x and y are the top-left corner of the current cell, starting at the top-left of
                // workingRect.
                int y = workingRect.Top;
                for (int row = 0; row < colsAndRows.Height; row++)
                {
                    for (int col = 0; col < colsAndRows.Width; col++)
                    {
                        // imageNo arrives by ref and carries on from the last page; e.g. with a 4
                        // by 5 grid and 23 files, page 0 draws images 0 to 19 and page 1 draws
                        // images 20 to 22. Once the files run out, the remaining cells are skipped
                        // but rows still advance.
                        if (imageNo < files.Count)
                        {
                            //get filename of thumb
                            string path = System.Convert.ToString(thumbs[imageNo]);
                            //get the original file name
                            if (System.IO.File.Exists(path))
                            {
                                // The caption is looked up only for a thumbnail whose file exists;
                                // the x step below happens either way, so a missing file leaves
                                // its cell empty.
                                string titleStr = GetImageCaption(imageNo);

                                this.DrawSingleImage(g, path, titleStr, x, y);
                            }
                            // The grid steps by the largest thumbnail plus the gap, not by the
                            // cell size, so smaller thumbnails make a grid narrower than
                            // workingRect.
                            x += this.maxSingleImageSize.Width + this.imageDistance;
                            imageNo++;
                        }
                    }
                    //new row

                    x = workingRect.Left;
                    // Each row moves down by the largest thumbnail height plus the gap.
                    y += this.maxSingleImageSize.Height + this.imageDistance;
                }

                //save as image
                string indexPrintPath = System.IO.Path.GetTempFileName();
                // The page is written to a new temp file, which the caller owns through
                // IndexPrints.
                page.Save(indexPrintPath, new JpegEncoder(100), null);
                indexPrints.Add(indexPrintPath);
            }
        }

        /// <summary>
        /// For FileName, fileNames is read only when it has entries, otherwise the name part of the
        /// path in files is used. Progressive gives the 1-based position, so imageNo 7 becomes "8".
        /// None and any other value give an empty string.
        /// </summary>
        private string GetImageCaption(int imageNo)
        {
            switch (captionType) 
            {
                case IndexPrintCaptionType.FileName:
                {
                    if (fileNames.Count > 0)
                    {
                        return System.Convert.ToString(fileNames[imageNo]);
                    }
                    else
                    {
                        return System.IO.Path.GetFileName(System.Convert.ToString(files[imageNo]));
                    }
                }

                case IndexPrintCaptionType.Progressive:
                {
                    return System.Convert.ToString(imageNo + 1);
                }

                default:
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Draws image with its caption
        /// </summary>
        /// <param name="g">Graphics object of real page</param>
        /// <param name="imagePath">Image path</param>
        /// <param name="caption">caption</param>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        private void DrawSingleImage(Graphics g, string imagePath, string caption, int x, int y)
        {
            // Any exception while loading or drawing is swallowed and leaves the cell as it is, so
            // one bad thumbnail does not stop the page.
            try
            {
                using (AtalaImage image = new AtalaImage(imagePath))
                {
                    // The thumbnail is centred in a cell of maxSingleImageSize; e.g. a 215 by 224
                    // cell and a 200 by 150 thumbnail give offsets of (215-200)/2 = 7 and
                    // (224-150)/2 = 37 after integer division.
                    Rectangle imageAreaRect = new Rectangle(x + (maxSingleImageSize.Width - image.Width) / 2, 
                            y + (maxSingleImageSize.Height - image.Height) / 2,
                            image.Width, image.Height);

                    // The black fill sits under the image and shows through any part of the
                    // rectangle the image leaves uncovered, whatever BackColor is.
                    g.FillRectangle(System.Drawing.Brushes.Black, imageAreaRect);
					image.Draw(g, imageAreaRect);

                    using (Pen imageRectPen = new Pen(imageRectColor))
                    {
                        g.DrawRectangle(imageRectPen, imageAreaRect);
                    }

                    //вывести надпись
                    if (ValnoRa.Common.CommonHelper.IsValidString(caption))
                    {
                        SizeF captionSize = g.MeasureString(caption, this.imageCaptionFont);
                        // Adds four pixels of padding on each side of the measured text;
                        // Convert.ToInt32 rounds the float width and height.
                        int captionWidth = System.Convert.ToInt32(captionSize.Width) + 8;
                        int captionHeight = System.Convert.ToInt32(captionSize.Height) + 8;

                        // The caption box is centred across the cell and rests on the cell's
                        // bottom edge rather than the image's, so with a short thumbnail it can
                        // sit below the picture.
                        Rectangle captionRect = new Rectangle(x + (maxSingleImageSize.Width - captionWidth) / 2,
                                                              y + (maxSingleImageSize.Height - captionHeight),
                                                              captionWidth, captionHeight);

                        using (Brush brush = new SolidBrush(imageCaptionFillColor))
                        {
                            g.FillRectangle(brush, captionRect);
                        }

                        using (Pen imageCaptionRectPen = new Pen(imageCaptionRectColor))
                        {
                            g.DrawRectangle(imageCaptionRectPen, captionRect);
                        }

                        using (Brush brush = new SolidBrush(imageCaptionTextColor))
                        {
                            StringFormat format = new StringFormat();
                            format.Alignment = StringAlignment.Center;
                            format.LineAlignment = StringAlignment.Center;

                            g.DrawString(caption, imageCaptionFont, brush, captionRect, format);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///  Gets the number of requested pages
        /// </summary>
        /// <returns></returns>
        private int GetPageCount()
        {
            // Rounds the number of pages up; e.g. 23 files on a 4 by 5 grid: 23 / 20 = 1 with 3
            // left over, which gives 2 pages. No files gives 0 pages, and so no page files.
            int rest;
            int result;
            //how many images can fit to the page
            int images = colsAndRows.Width * colsAndRows.Height;
            result = files.Count / images;
            rest = files.Count % images;
            if (rest > 0)
            {
                result++;
            }
            return result;
        }

        private void DeleteFiles()
        {
            //Remove thumbnails from print
            foreach (string temp in thumbs)
            {
                // Deletes every thumbnail temp file, including the empty ones left by failed
                // loads; the caller clears the list afterwards.
                ValnoRa.Common.CommonHelper.ForceDeleteFile(temp);
            }
        }
        #endregion

        #region " Public Methods "

        /// <summary>
        /// Lays out the header box and the grid, makes the thumbnails and draws the pages into IndexPrints
        /// </summary>
        public void BuildIndexPrints()
        {
            // The page count is worked out first because DrawHeader prints it on each page.
            pageCount = GetPageCount();
            // File.Exists returns false for a null or missing path, so without a LogoPath there is
            // no logo and the header height ignores it.
            logoImage = System.IO.File.Exists(logoPath) ? new AtalaImage(logoPath) : null;
            // Cleanup in finally also runs when a page fails, so thumbnail deletion and logo
            // disposal are not skipped.
            try
            {
                // The header holds two text lines, or the logo when that is taller.
                int headerHeight = Math.Max(headerBoxFont.Height * 2, logoImage != null ? logoImage.Height : 0) + headerBoxMargin * 2;
                headerBoxRect = new Rectangle(pageMargin, pageMargin, pageSize.Width - pageMargin * 2, headerHeight);
                // Example: a 1000 by 1400 page with margin 40 and a header 100 high gives a header
                // box at (40, 40) sized 920 by 100, and a working area from y 160 to y 1360 that
                // is 920 wide and 1200 high.
                workingRect = Rectangle.FromLTRB(pageMargin, headerBoxRect.Bottom + imageDistance, pageSize.Width - pageMargin, pageSize.Height - pageMargin);

                // Each cell is an equal share of the working area less the gaps between cells.
                singleImageSize = new Size((workingRect.Width - imageDistance * (colsAndRows.Width - 1)) / colsAndRows.Width,
                    (workingRect.Height - imageDistance * (colsAndRows.Height - 1)) / colsAndRows.Height);
                // Continuing the example, 4 columns with gap 20 give cells (920 - 60) / 4 = 215
                // wide and 5 rows give (1200 - 80) / 5 = 224 high. Thumbnails are made only once
                // the cell size is known, and their largest size becomes the grid step.
                maxSingleImageSize = LoadThumbsAndGetSingleImageSize(singleImageSize);

                // One counter runs across all pages, so each file is drawn exactly once, in list
                // order.
                int imageNo = 0;
                for (int pageNo = 0; pageNo < pageCount; pageNo++)
                {
                    DrawPage(ref imageNo, pageNo);
                }
            }
            finally
            {
                DeleteFiles();
                // Clearing thumbs lets a later build start fresh; indexPrints is not cleared here,
                // so the pages of repeated builds pile up in it.
                thumbs.Clear();
                if (logoImage != null)
                {
                    logoImage.Dispose();
                    logoImage = null;
                }
            }
        }

        /// <summary>
        /// Remove index print files from physical disk, this method MUST be called after print manually
        /// </summary>
        public void DeleteIndexPrints()
        {
            // Every page file listed so far is deleted, but the paths stay in IndexPrints.
            foreach (string indexPrintPath in indexPrints)
            {
                ValnoRa.Common.CommonHelper.ForceDeleteFile(indexPrintPath);
            }
        }
        #endregion
    }
}
