using System;
using System.IO;
using System.Collections;
using System.Drawing;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing;

namespace ValnoRa.Extensions.Atalasoft.DotImage
{
    /// <summary>
    /// This clas helps to create sample prints. Pages are created and return as images
    /// </summary>
    public class SamplePrintBuilder : ValnoRa.Common.DisposableObject
    {		
        #region " Private Constants "
        private const int defaultBoxHeight = 50;    
        #endregion

        #region " Public Classes "
        /// <summary>
        /// Provides information about sample print page: file and original file name
        /// </summary>
        public class SamplePrintFile : IComparable
        {
            #region " Private Vars "
            private string path = null;
            private string origFileName = null;
            #endregion

            public SamplePrintFile(string path, string origFileName)
            {
                this.path = path;
                this.origFileName = origFileName;
            }

            #region " Getters/Setters "
            public string Path
            {
                get
                {
                    return path;
                }
            }

            public string OrigFileName
            {
                get 
                {
                    return origFileName;
                }
            }
            #endregion

            #region " IComparable Members "
            public int CompareTo(object obj)
            {
                SamplePrintFile samplePrintFile = obj as SamplePrintFile;
                if (samplePrintFile != null)
                {
                    // Case-insensitive order by original file name; any other object compares as
                    // equal.
                    return string.Compare(this.origFileName, samplePrintFile.OrigFileName, true);
                }
                return 0;
            }
            #endregion
        }
        #endregion

        #region " Private Vars "
		private ArrayList files;
        private ArrayList prints;
        private string logoPath;
        private string samplePrintOverlayPath;
        private bool fillImages;
        private Size singleImageSize;
        private Size pageSize;

        private string pageTitle;
        private int pageTopMargin;
        private int pageBottomMargin;
        private int pageLeftMargin;
        private int pageRightMargin;
        private int headerBoxMargin;

        private Font headerBoxFont;
        private Font captionFont;

        private int columnCount;
        private int rowCount;
        private int pageCount;

        private int verticalDistance;
        private int horizontalDistance;		
        private int captionPhotoDistance;

        private Rectangle headerBoxRect;
        private Rectangle workingRect;
        private ArrayList thumbs;
        private AtalaImage logoImage;
        private AtalaImage samplePrintOverlayImage;
        #endregion

        #region " Create "
        /// <summary>
        /// Starts with empty lists and default fonts, which the builder owns and disposes.
        /// </summary>
        public SamplePrintBuilder()
        {
            files = new ArrayList();
            prints = new ArrayList();
            thumbs = new ArrayList();
            headerBoxMargin = 10;
            headerBoxFont = new Font("Arial", 20);
            captionFont = new Font("Arial", 10);
        }
        #endregion

        #region " Public Props "

        /// <summary>
        /// The title of sample print (project name, photographer name etc.)
        /// </summary>
        public string PageTitle
        {
            get
            {
                return pageTitle;
            }
            set
            {
                pageTitle = value;
            }
        }

        public int PageTopMargin
        {
            get
            {
                return pageTopMargin;
            }
            set
            {
                pageTopMargin = value;
            }
        }

        public int PageBottomMargin
        {
            get
            {
                return pageBottomMargin;
            }
            set
            {
                pageBottomMargin = value;
            }
        }

        public int PageLeftMargin
        {
            get
            {
                return pageLeftMargin;
            }
            set
            {
                pageLeftMargin = value;
            }
        }

        public int PageRightMargin
        {
            get
            {
                return pageRightMargin;
            }
            set
            {
                pageRightMargin = value;
            }
        }

        public int HorizontalDistance 
        {
            get
            {
                return horizontalDistance;
            }
            set
            {
                horizontalDistance = value;
            }
        }

        public int VerticalDistance
        {
            get
            {
                return verticalDistance;
            }
            set
            {
                verticalDistance = value;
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

        public Font CaptionFont
        {
            get
            {
                return captionFont;
            }
            set
            {
                captionFont = value;
            }
        }

        /// <summary>
        /// Original files ArrayList to create the sample print
        /// </summary>
        public ArrayList Files
        {
            get
            {
                return files;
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

        public string SamplePrintOverlayPath
        {
            get
            {
                return samplePrintOverlayPath;
            }
            set
            {
                samplePrintOverlayPath = value;
            }
        }

		/// <summary>
		/// The size that any file will be resampled
		/// </summary>
		public Size SingleImageSize
		{
			get
			{
				return singleImageSize;
			}
			set
			{
				singleImageSize = value;
			}
		}

        /// <summary>
        /// The sample print page size in pixels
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

		/// <summary>
		/// The generated sample prints as ArrayList
		/// </summary>
        public ArrayList Prints
        {
            get
            {
                return prints;
            }
        }

        /// <summary>
        /// Space between image and its caption
        /// </summary>
        public int CaptionPhotoDistance
        {
            get
            {
                return this.captionPhotoDistance;
            }
            set
            {
                this.captionPhotoDistance = value;
            }
        }
		#endregion

        #region " Private Methods "

        /// <summary>
        /// Load and create thumbnails for each file; files that cannot be loaded are removed from the list
        /// </summary>
        private void LoadThumbsAndCalcImageSize()
        {
            int maxHeight = 0;
			int maxWidth = 0;
			ArrayList removed = new ArrayList();

            foreach (SamplePrintFile samplePrintFile in files)
            {
               string path = samplePrintFile.Path;
 
				//create empty image
                string newImagePath = System.IO.Path.GetTempFileName();

                try
                {                 
                    using(AtalaImage resampled = DotImageHelper.PrepareImage(path, singleImageSize.Width, singleImageSize.Height, fillImages, true))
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
                    //put short string to the list as well
                    thumbs.Add(newImagePath);
                }
				catch
                {
                    removed.Add(samplePrintFile);
				}
            }
			
			// Removed after the loop, because changing an ArrayList while a foreach enumerates it
			// throws.
			foreach (SamplePrintFile file in removed)
			{
				files.Remove(file);
			}
        }

        /// <summary>
        /// Draw the header box of the sample print page
        /// </summary>
        /// <param name="g">Graphics object to draw</param>
        private void DrawHeader(Graphics g)
        {
            Rectangle logoRect = Rectangle.Empty;

            //if logo is availabe the draw
            if (logoImage != null)
            {
                // The logo is pinned to the top-left inner margin at its own pixel size.
                logoRect = new Rectangle(headerBoxRect.X + headerBoxMargin,
                                headerBoxRect.Y + headerBoxMargin,
                                logoImage.Width, logoImage.Height);

                logoImage.Draw(g, logoRect);                
            }            

            SizeF captionSize = g.MeasureString(this.pageTitle, this.headerBoxFont);
            int newX;

            if (logoImage != null)
            {
                newX = logoRect.Right + headerBoxMargin;
            }
            else
            {
                newX = headerBoxRect.Left + headerBoxMargin;
            }

            // The title baseline sits on the bottom margin of the box, to the right of the logo
            // when there is one.
            int newY = headerBoxRect.Bottom - System.Convert.ToInt32(captionSize.Height) - this.HeaderBoxMargin;

            g.DrawString(pageTitle, headerBoxFont, Brushes.Black, newX, newY );
            g.DrawRectangle(Pens.Black, this.headerBoxRect);
        }

        /// <summary>
        /// Draws a single page with given images
        /// </summary>
        /// <param name="imageNo">Actual image number</param>
        private void DrawPage(ref int imageNo, int pageNo, int baseY)
        {
            using (AtalaImage page = new AtalaImage(this.pageSize.Width, this.pageSize.Height, PixelFormat.Pixel24bppBgr))
            {
                Graphics g = page.GetGraphics();

                //page background
                g.FillRectangle(Brushes.White, new Rectangle(0, 0, page.Width, page.Height));

                //header
                this.DrawHeader(g);

                //images
                int x = workingRect.Left;
                int y = baseY;

                for (int row = 0; row < this.rowCount; row++)
                {
                    for (int col = 0; col < this.columnCount; col++)
                    {
                        if (imageNo < this.files.Count)
                        {
                            //get filename of thumb
                            string path = System.Convert.ToString(thumbs[imageNo]);

                            //get the original file name
                            string orgCaption = this.GetImageCaption(imageNo);
 
                            this.DrawSingleImage(g, path, orgCaption, x, y);

                            // Pitch is the configured SingleImageSize, not the real thumbnail
                            // size. Example: width 400, distance 10 gives 410 per column.
                            x += this.singleImageSize.Width + this.horizontalDistance;
                            imageNo++;
                        }
                    }
                    //new row
                    x = workingRect.Left;
                    y += this.singleImageSize.Height + this.verticalDistance;
                }

                //save as image
                string pagePath = System.IO.Path.GetTempFileName();
                // Default JPEG quality is used; the path goes to Prints, and DeletePrints removes
                // it.
                page.Save(pagePath, new JpegEncoder(), null);
                prints.Add(pagePath);
            }
        }

        /// <summary>
        /// Load sample print overlay image file if exists
        /// </summary>
        /// <param name="path">sample print overlay image path</param>
        /// <returns></returns>
        private AtalaImage GetSamplePrintOverlayImage(string path)
        {
            AtalaImage image = null;
            if (System.IO.File.Exists(path))
            {
                image = new AtalaImage(path);

                // The overlay is resampled to the thumbnail width, so it spans a full-width image.
                ResampleCommand resample = new ResampleCommand(this.singleImageSize.Width);
                image = resample.ApplyToImage(image);
            }
            return image;
        }

        /// <summary>
        /// Draw overlay image in the centre of the given rectangle
        /// </summary>
        /// <param name="g">graphic</param>
        /// <param name="imgRect">rectangle of image</param>
        private void DrawOverlayImage(Graphics g, Rectangle imgRect)
        {
            if (this.samplePrintOverlayImage != null)
            {
                // Centres the overlay on the image. Example: image X 100, width 400, overlay width
                // 200 gives X 200.
                int X = imgRect.X + (imgRect.Width / 2) - (this.samplePrintOverlayImage.Width / 2);
                int Y = imgRect.Y + (imgRect.Height / 2) - (this.samplePrintOverlayImage.Height / 2);
                Rectangle overlayimageRect = new Rectangle(X, Y, this.samplePrintOverlayImage.Width, this.samplePrintOverlayImage.Height);
                this.samplePrintOverlayImage.Draw(g, overlayimageRect);
            }
        }

        /// <summary>
        /// Draws image with its caption in sample print
        /// </summary>
        /// <param name="g">Graphics object of real page</param>
        /// <param name="imagePath">Image path</param>
        /// <param name="imageCaption">Caption</param>
        /// <param name="x">x coordinate</param>
        /// <param name="y">y coordinate</param>
        private void DrawSingleImage(Graphics g, string imagePath, string imageCaption, int x, int y)
        {
            //draw image to sheet
            using (AtalaImage image = new AtalaImage(imagePath))
            {                
                Rectangle imgRect = new Rectangle(x, y, image.Width, image.Height);              

                //fill the image area with opaque background
                g.FillRectangle(Brushes.Black, imgRect);
                image.Draw(g, imgRect);

                //overwritte the generated watermark
                this.DrawOverlayImage(g, imgRect);
                
                //draw image's frame
                g.DrawRectangle(Pens.Black, imgRect);

                //draw image caption
                SizeF textRect = g.MeasureString(imageCaption, this.captionFont);
                int boxWidth = Convert.ToInt32(textRect.Width);
                int boxHeight = Convert.ToInt32(textRect.Height);
				
                // The caption is centred at the image's bottom edge; the -1 keeps its frame inside
                // the image frame.
                Rectangle captionRect = new Rectangle(x + ((image.Width - boxWidth) / 2), y + (image.Height - boxHeight)-1, boxWidth, boxHeight);
					
                //white background as subtitle place
				g.FillRectangle(Brushes.White, captionRect);
				
				//subtitle frame
				g.DrawRectangle(Pens.Black, captionRect);

				//draw subtitle
                g.DrawString(imageCaption, captionFont, Brushes.Black, captionRect.X, captionRect.Y);
            }
        }

        private string GetImageCaption(int imageNo)
        {
            if (files.Count > 0)
            {
                SamplePrintFile samplePrintFile = files[imageNo] as SamplePrintFile;
                return samplePrintFile.OrigFileName;
            }
            else
            {
                return string.Empty;
            }
        }        

        /// <summary>
        /// Sorts the files by original name, lays out the header box and the grid, and draws the pages into Prints
        /// </summary>
        public void BuildPrints()
        {
            files.Sort();
            logoImage = System.IO.File.Exists(logoPath) ? new AtalaImage(logoPath) : null;
            samplePrintOverlayImage = GetSamplePrintOverlayImage(samplePrintOverlayPath);
            LoadThumbsAndCalcImageSize();

            // The header box is defaultBoxHeight high, or as high as the logo with its margins.
            int headerHeight = Math.Max(defaultBoxHeight, logoImage != null ? logoImage.Height + headerBoxMargin * 2 : 0);
            headerBoxRect = new Rectangle(pageLeftMargin, pageTopMargin, pageSize.Width - pageLeftMargin - pageRightMargin, headerHeight);
            workingRect = Rectangle.FromLTRB(pageLeftMargin, headerBoxRect.Bottom + verticalDistance, pageSize.Width - pageRightMargin, pageSize.Height - pageBottomMargin);

            // As many cells as fit across and down, at least one each way.
            columnCount = Math.Max(1, (workingRect.Width + horizontalDistance) / (singleImageSize.Width + horizontalDistance));
            rowCount = Math.Max(1, (workingRect.Height + verticalDistance) / (singleImageSize.Height + verticalDistance));
            pageCount = (files.Count + columnCount * rowCount - 1) / (columnCount * rowCount);

            int imageNo = 0;
            for (int pageNo = 0; pageNo < pageCount; pageNo++)
            {
                DrawPage(ref imageNo, pageNo, workingRect.Top);
            }

            foreach (string thumb in thumbs)
            {
                ValnoRa.Common.CommonHelper.ForceDeleteFile(thumb);
            }
            thumbs.Clear();
        }

        /// <summary>
        /// Delete sample print WORKING files 
        /// </summary>
        public void DeletePrints()
        {
            //delete prints (pages)
            foreach (string temp in prints)
            {
                ValnoRa.Common.CommonHelper.ForceDeleteFile(temp);
            }
        }

        #endregion

        #region " DisposableObject Members "
        protected override void DisposeManagedResources()
        {
            try
            {
                // Fonts assigned to HeaderBoxFont and CaptionFont are disposed here, so they are
                // owned by this builder once set.
                this.headerBoxFont.Dispose();
                this.headerBoxFont = null;

                this.captionFont.Dispose();
                this.captionFont = null;

                if (this.logoImage != null)
                {
                    this.logoImage.Dispose();
                    this.logoImage = null;
                }

                if (this.samplePrintOverlayImage != null)
                {
                    this.samplePrintOverlayImage.Dispose();
                    this.samplePrintOverlayImage = null;
                }
            }
            finally
            {
                // In finally so the base cleanup runs even if one Dispose throws.
                base.DisposeManagedResources();
            }
        }
        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            //sorting in sample print is defined before create page, it doesn't affect to this method
            return 0;
        }        
        #endregion
    }
}
