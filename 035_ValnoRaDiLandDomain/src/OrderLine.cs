/*
 * Represents one image line of an order and turns its source file into printable output. FileName
 * is resolved under the acquisition order's images folder, and the print, preview and thumbnail
 * paths are derived from it by adding a prefix. Prices are recomputed from the order and product
 * just before each save. Prepare and GetPreparedImage resize or compose the source according to
 * the print type, then apply any overlay, auto color and output-profile adjustments and save a
 * JPEG print file. For composition pages, the template methods swap page templates and carry the
 * existing images and texts over into the slots of the new template.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Channels;
using Atalasoft.Imaging.ImageProcessing.Effects;
using DevExpress.Xpo;
using ValnoRa.Common;
using ValnoRa.DiLand.OutputProfiles;
using ValnoRa.Extensions.Atalasoft.DotImage;

namespace ValnoRa.DiLand.Domain
{
	public class OrderLine : SimpleObject
	{
		#region Members
		/// <summary>
		/// Set through the persistent association; FileName and pricing both depend on this order.
		/// </summary>
		private Order acquisitionOrder = null;   // cfr Order.OrderLines
		/// <summary>
		/// The order whose OrderType and ProductType decide whether the overlay image is applied.
		/// </summary>
		private Order workingOrder = null;       // cfr Order.WorkingOrderLine
		/// <summary>
		/// Path relative to the acquisition order's images folder; every derived file name is built
		/// from it.
		/// </summary>
		private string localFileName = string.Empty;
		/// <summary>
		/// Kept through the OrigFileName setter, so the stored value is already purged and has a
		/// stem of at most 60 characters.
		/// </summary>
		private string origFileName = string.Empty;
		private Product product = null;
		private ProductOutputProfile productOutputProfile = null;
		private int quantity = 0;
		private decimal unitPrice = 0;
		private decimal linePrice = 0;
		/// <summary>
		/// Lets this single line be priced at zero even when the order itself is priced normally.
		/// </summary>
		private bool ignorePrice = false;

		/// <summary>
		/// Cached bitmaps loaded from disk; DisposeThumb releases them and clears the cache so the
		/// next access reloads them.
		/// </summary>
		private Image thumbImage = null;
		private Image croppedThumbImage = null;

		/// <summary>
		/// Only holds a flag for callers; nothing in this class reads it.
		/// </summary>
		private bool refreshThumbs = false;

        /// <summary>
        /// Zero-based page index; PageNumber adds one, and GetValidPageRect uses its parity to
        /// place the gutter.
        /// </summary>
        private int position = 0;
        private string pageTemplateId = string.Empty;
        private string pageBackground = string.Empty;

        /// <summary>
        /// Snapshot of a filled image slot taken before ApplyPageTemplate deletes the old page
        /// items, so its content can be placed in the new template.
        /// </summary>
        private class RemovedImageFromPageTemplateInfo
        {
            public readonly string FileName = null;
            public readonly string LinkedTextContent = null;
            public readonly int Angle = 0;
            public readonly string Mask = null;
            /// <summary>
            /// Taken from the slot's thumbnail size; true only when height strictly exceeds width,
            /// so a square image counts as not vertical.
            /// </summary>
            public readonly bool IsVertical = false;

            public RemovedImageFromPageTemplateInfo(string fileName, string linkedTextContent, int angle, string mask, bool isVertical)
            {
                FileName = fileName;
                LinkedTextContent = linkedTextContent;
                Angle = angle;
                Mask = mask;
                IsVertical = isVertical;
            }
        }
		#endregion

		#region Properties
		[Association("AcquisitionOrder-OrderLine")]
		public Order AcquisitionOrder
		{
			set
			{
				acquisitionOrder = value;
			}
			get 
			{
				return acquisitionOrder;
			}
		}
		
		[Association("WorkingOrder-OrderLine")]
		public Order WorkingOrder
		{
			set
			{
				workingOrder = value;
			}
			get 
			{
				return workingOrder;
			}
		}

		/// <summary>
		/// Returns null when the line has no acquisition order, so every derived path below depends
		/// on that order being set.
		/// </summary>
		public string FileName
		{
			get
			{
				if (acquisitionOrder == null) return null;
				return Path.Combine(AcquisitionOrder.GetImagesFolder(), localFileName);
			}
		}

		public string MaskFileName
		{
			get
			{
                // Same path with the extension replaced, e.g. folder/a.jpg becomes folder/a.msk.
                return Path.ChangeExtension(FileName, ".msk");
			}
		}

		public string LocalFileName
		{
			get
			{
				return localFileName; 
			}
			set
			{
				localFileName = value;
			}
		}

		public string OrigFileName
		{
			get
			{
				return origFileName; 
			}
			// Purges the name, then keeps only the first 60 characters of the stem and the
			// original extension; a 70-character stem followed by ".png" is stored as its first 60
			// characters plus ".png".
			set
			{
                string name = CommonHelper.PurgeFileName(value);
                name = StringHelper.StringLeft(Path.GetFileNameWithoutExtension(name), 60) + Path.GetExtension(name);
                origFileName = name; 
			}
		}

		/// <summary>
		/// Puts the prefix and an underscore in front of the master file name in the same folder,
		/// e.g. prefix "Thumb" on folder/a.jpg gives folder/Thumb_a.jpg.
		/// </summary>
		private string GetFileName(string prefix)
		{
            string fileName = FileName;
			string folder = Path.GetDirectoryName(fileName);
			string masterFileName = Path.GetFileName(fileName);
			return Path.Combine(folder, prefix + "_" + masterFileName);
		}

        /// <summary>
        /// With a product, a.jpg becomes Print_&lt;product oid&gt;_a.jpg; without one, it becomes
        /// Print_a.jpg. This lets the same image prepared for two products keep two separate print
        /// files.
        /// </summary>
        public string GetPrintFileName()
		{
            // ensure that the file name is unique per product
            string add = string.Empty;
            if (Product != null) add = "_" + Product.Oid.ToString();
            return GetFileName("Print" + add);
		}

		public string PreviewFileName
		{
			get
			{
                return GetFileName("Preview");
			}
		}

		public string ThumbFileName
		{
			get
			{
                return GetFileName("Thumb");
			}
		}

		public string CroppedThumbFileName
		{
			get
			{
				return GetFileName("CroppedThumb");
			}
		}

		public Product Product
		{
			set
			{
				product = value;
			}
			get 
			{
				return product; 
			}
		}

		public ProductOutputProfile ProductOutputProfile
		{
			set
			{
				productOutputProfile = value;
			}
			get 
			{
				return productOutputProfile; 
			}
		}

		public int Quantity
		{
			set
			{
				quantity = value;
			}
			get 
			{
				return quantity; 
			}
		}

		public decimal UnitPrice
		{
			set
			{
				unitPrice = value;
			}
			get 
			{
				return unitPrice; 
			}
		}

		public decimal LinePrice
		{
			set
			{
				linePrice = value;
			}
			get 
			{
				return linePrice; 
			}
		}

		public string ProductDescription
		{
			get
			{
				if (product != null) return product.Description;
				return string.Empty;
			}
		}

		public string ProductOutputProfileName
		{
			get
			{
				if (productOutputProfile != null) return productOutputProfile.OutputProfileName;
				return string.Empty;
			}
		}

		public bool IgnorePrice
		{
			set
			{
				ignorePrice = value;
			}
			get 
			{
				return ignorePrice;
			}
		}

		/// <summary>
		/// Any failure is ignored; callers check afterwards whether the thumbnail file exists
		/// instead of expecting an exception.
		/// </summary>
		public void GenerateThumb()
		{
            try
            {
                DotImageHelper.GenerateFastThumb(FileName, ThumbFileName, 210);
            }
            catch
            {
            }
		}

		/// <summary>
		/// Loaded lazily and cached. The thumbnail is generated only if its file is missing, and
		/// null is returned when it still cannot be produced.
		/// </summary>
		public Image Thumb
		{
			get
			{
				if (thumbImage == null)
				{
                    string thumbFileName = ThumbFileName;
                    if (!File.Exists(thumbFileName)) GenerateThumb();
                    if (File.Exists(thumbFileName)) thumbImage = Image.FromFile(thumbFileName);
				}
				return thumbImage;
			}
		}

		/// <summary>
		/// Falls back to the plain Thumb when there is no product, when the product does not
		/// display crops, or when the print type is FitImage, because no crop frame applies in
		/// those cases.
		/// </summary>
		public Image CroppedThumb
		{
			get
			{
				Product prd = this.Product;
				if (prd == null || (!prd.DisplayCrop) || GetPrintType() == PrintType.FitImage) return Thumb;

                string thumbFileName = ThumbFileName;
				string fileName = CroppedThumbFileName;
				if (croppedThumbImage == null)
				{
                    // The cropped file is removed before each rebuild, so a change to the
                    // product's crop size takes effect the first time the cache is empty.
                    CommonHelper.ForceDeleteFile(fileName);
                	if (!File.Exists(fileName))
					{
                        // The thumbnail is copied to a temporary file, and the crop is generated
                        // from that copy rather than from the thumbnail itself.
                        string tmpFileName = System.IO.Path.GetTempFileName();
                        try
                        {
                            if (!File.Exists(thumbFileName)) GenerateThumb();
                            if (File.Exists(thumbFileName))
                            {
                                File.Copy(thumbFileName, tmpFileName, true);
                                DotImageHelper.CreateCroppedThumb(tmpFileName, fileName, 140,
                                    210, prd.CropHeight, prd.CropWidth, System.Drawing.Color.Yellow,
                                    DotImageHelper.ImageThumbType.FitToWidth, 5);
                            }
                        }
                        finally
                        {
                            // Runs even when generation throws, so the temporary copy never
                            // outlives this call.
                            CommonHelper.ForceDeleteFile(tmpFileName);
                        }
					}
                    if (File.Exists(fileName)) croppedThumbImage = System.Drawing.Image.FromFile(fileName);
				}
				return croppedThumbImage;
			}
		}

		/// <summary>
		/// NonPersistent keeps this flag out of the XPO-mapped columns.
		/// </summary>
		[NonPersistent]
		public bool RefreshThumbs
		{
			set
			{
				refreshThumbs = value;
			}
			get 
			{
				return refreshThumbs; 
			}
		}

        public int Position
        {
            set
            {
                position = value;
            }
            get
            {
                return position;
            }
        }

        /// <summary>
        /// One-based number for display; position 0 is page 1.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return position + 1;
            }
        }

        public string PageTemplateId
        {
            set
            {
                pageTemplateId = value;
            }
            get
            {
                return pageTemplateId;
            }
        }

        public string PageBackground
        {
            set
            {
                pageBackground = value;
            }
            get
            {
                return pageBackground;
            }
        }

        /// <summary>
        /// Aggregated, so these page items belong to the line; ApplyPageTemplate replaces them as a
        /// whole.
        /// </summary>
        [Aggregated]
        [Association("OrderLine-OrderPageImage", typeof(OrderPageImage))]
        public XPCollection PageImages
        {
            get
            {
                return GetCollection("PageImages");
            }
        }

        [Aggregated]
        [Association("OrderLine-OrderPageText", typeof(OrderPageText))]
        public XPCollection PageTexts
        {
            get
            {
                return GetCollection("PageTexts");
            }
        }

        /// <summary>
        /// Index prints are recognised only by the "IndexPrint_" prefix of the local file name, and
        /// Prepare returns them unchanged.
        /// </summary>
        public bool IsIndexPrint
        {
            get
            {
                string localFileName = LocalFileName;
                return CommonHelper.IsValidString(localFileName) && localFileName.StartsWith("IndexPrint_");
            }
        }
		#endregion

		#region Methods
		/// <summary>
		/// Zero when either the order or the product is missing; otherwise the order's price for
		/// this product.
		/// </summary>
		private decimal GetUnitPrice()
		{
			if (AcquisitionOrder != null && Product != null)
			{
                return this.AcquisitionOrder.GetPriceByProduct(this.Product);
			}
			return 0;
		}

		/// <summary>
		/// Compositions, orders flagged IgnorePrice and lines flagged ignorePrice all get a unit
		/// price of 0. Otherwise the order's price for the product is used, e.g. quantity 3 at 2.50
		/// gives a line price of 7.50.
		/// </summary>
		public void Recalc()
		{
			if (this.AcquisitionOrder == null)
			{
				unitPrice = 0;
			}
			else
			{
                if (this.AcquisitionOrder.IsComposition || this.AcquisitionOrder.IgnorePrice || this.ignorePrice)
				{
					unitPrice = 0;
				}
				else
				{
					unitPrice = GetUnitPrice();
				}
			}
			linePrice = quantity * unitPrice;
		}

		/// <summary>
		/// Recalculating before the base save means the stored unit and line prices always match
		/// the current quantity, product and flags.
		/// </summary>
		protected override void OnSaving()
		{
			Recalc();
			base.OnSaving();
		}

		/// <summary>
		/// A zero or negative quantity never needs processing. Composition lines always do, and
		/// other lines only when their source file exists on disk.
		/// </summary>
		public bool HasToProcess()
		{
			if (Quantity > 0)
			{
                if (acquisitionOrder.OrderType == OrderType.Composition)
                {
                    return true;
                }
                else
                {
				    return File.Exists(FileName);
                }
			}
			return false;
		}

		/// <summary>
		/// For example, origFileName "beach.png", counter 7 and basePath "out" give
		/// out/beach-0007.png; the counter is always padded to at least four digits.
		/// </summary>
		public string ComposeOrigFileName(string basePath, int counter)
		{
			string fileName = string.Format("{0}-{1}{2}",
				Path.GetFileNameWithoutExtension(origFileName),
                counter.ToString("0000"), 
				Path.GetExtension(origFileName));
			return Path.Combine(basePath, fileName);
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
            ignorePrice = false;
		}

		/// <summary>
		/// The cached images are disposed first, because a GDI+ Image loaded with FromFile keeps
		/// its file open until it is disposed, and open files cannot be deleted.
		/// </summary>
		public void DeleteThumbs()
		{
			DisposeThumb();
            CommonHelper.CollectGC();
			CommonHelper.ForceDeleteFile(ThumbFileName);
			CommonHelper.ForceDeleteFile(CroppedThumbFileName);
		}

		public void DisposeThumb()
		{
			if(thumbImage != null)
			{
				thumbImage.Dispose();
				thumbImage = null;
			}
			if(croppedThumbImage != null)
			{
				croppedThumbImage.Dispose();
				croppedThumbImage = null;
			}
		}

		/// <summary>
		/// The decision is based on OrigFileName, not on the file contents. The file is re-encoded
		/// to a .tmp sibling, then moved over the master. OrigFileName is renamed to .jpg
		/// afterwards, so later calls skip the conversion.
		/// </summary>
		private void ConvertToJpegIfNeed()
		{
			if (!CommonHelper.IsJpeg(OrigFileName))
			{
				string tmpFile = Path.ChangeExtension(FileName, ".tmp");
				using (AtalaImage img = new AtalaImage(this.FileName))
				{
					img.Save(tmpFile, new JpegEncoder(Settings.Current.JpegQuality), null);
				}
				CommonHelper.ForceDeleteFile(this.FileName);
				File.Move(tmpFile, this.FileName);
				OrigFileName = Path.ChangeExtension(OrigFileName, ".jpg");
			}
		}

		/// <summary>
		/// An existing print file is returned as is, so repeated calls reuse the first result.
		/// Otherwise the master is converted to JPEG if needed, prepared, and saved through a .tmp
		/// file, so the print name only ever refers to a completely written file.
		/// </summary>
		public string Prepare()
		{
            if (IsIndexPrint) return FileName;

			bool done = false;
			string newFileName = GetPrintFileName();
			if (File.Exists(newFileName)) return newFileName;

			ConvertToJpegIfNeed();

			try
			{
                // Passing true asks for null when no change is needed; in that case, and when
                // anything throws, the original FileName is returned.
                using (AtalaImage img = GetPreparedImage(true))
				{
                    if (img != null)
					{
						string tmpFile = Path.ChangeExtension(newFileName, ".tmp");
						img.Save(tmpFile, new JpegEncoder(Settings.Current.JpegQuality), null);
						File.Move(tmpFile, newFileName);
						done = true;
					}
				}
			}
			catch
			{
			}

			if (done) return newFileName;
			return FileName; // nessuna modifica: ritorno l'immagine originale
		}

        public AtalaImage GetPreparedImage()
        {
            return GetPreparedImage(false);
        }

        /// <summary>
        /// With openOnlyIfNeed false, an image is always returned. With true, the result is null
        /// when no print type produced an image and no overlay, auto correction or profile
        /// adjustment applies.
        /// </summary>
        public AtalaImage GetPreparedImage(bool openOnlyIfNeed)
        {
            lock (this.LocalFileName)
            {
                ValnoRa.DiLand.OutputProfiles.OutputProfile opAdp = this.ProductOutputProfile.OutputProfile.GetOutputProfileAdapter();
                PrintType pType = GetPrintType();

                // A Default print type is replaced by the adapter's choice only when the product
                // allows it; the enum value is converted by name.
                if (pType == PrintType.Default && this.Product.CanConvertDefaultPrintType())
                {
                    pType = (PrintType)System.Enum.Parse(typeof(PrintType), Convert.ToString(opAdp.ConvertDefaultPrintTypeTo()));
                }

                AtalaImage img = null;

                string printFileName = GetPrintFileName();
                // Any earlier print file is cleared first, because this call produces a fresh
                // image from the source.
                CommonHelper.ForceDeleteFile(printFileName);

                string sourceFileName = FileName;

                // Called before any branch reads sourceFileName.
                PhotoCommandHelper.PrepareImageFromCommandsFile(sourceFileName);

                // Fixed-size products are composed by print type. SimpleWallet and ComplexWallet
                // both use the wallet size, the product's pixel size, the spacing, the count and
                // the line flag. Fill and Fit are resized here only when the output profile cannot
                // do it itself.
                if (!this.Product.Variable)
                {
                    if (pType == PrintType.SimpleWallet)
                    {
                        img = DotImageHelper.CreateSimpleWallet(sourceFileName,
                            new System.Drawing.Size(this.Product.WalletPixelWidth, this.Product.WalletPixelHeigth),
                            new System.Drawing.Size(this.Product.PixelWidth, this.Product.PixelHeight),
                            this.Product.GetWalletPixelDistance(true), this.Product.NoOfWallets, this.Product.WalletDrawLines);
                    }
                    else if (pType == PrintType.ComplexWallet)
                    {
                        img = DotImageHelper.CreateComplexWallet(sourceFileName,
                            new System.Drawing.Size(this.Product.WalletPixelWidth, this.Product.WalletPixelHeigth),
                            new System.Drawing.Size(this.Product.PixelWidth, this.Product.PixelHeight),
                            this.Product.GetWalletPixelDistance(true), this.Product.NoOfWallets, this.Product.WalletDrawLines);
                    }
                    else if (pType == PrintType.PrintWithBorder)
                    {
                        img = DotImageHelper.CreatePrintWithBorder(sourceFileName,
                            new System.Drawing.Size(this.Product.PixelWidth, this.Product.PixelHeight), this.Product.BorderPixelMargin, System.Drawing.Color.White, false, this.Product.BorderFillImage);
                    }
                    else if (pType == PrintType.FillImage || pType == PrintType.FitImage)
                    {
                        if (!opAdp.SupportsFitAndFill())
                        {
                            bool fill = pType == PrintType.FillImage;
                            bool fit = !fill;
                            bool autoRotate = true;
                            img = DotImageHelper.PrepareImage(sourceFileName, this.Product.PixelWidth, this.Product.PixelHeight, fill, autoRotate, fit);
                        }
                    }
                    else if (pType == PrintType.Gadget)
                    {
                        img = DotImageHelper.PreparePageImage(sourceFileName, this.Product.PixelWidth, this.Product.PixelHeight, true, false, 0);
                    }
                }
                else
                {
                    // Variable-size products are resampled only for Fit or Fill, and only when the
                    // output profile lacks fit-and-fill support; other print types leave img null
                    // here.
                    if (!opAdp.SupportsFitAndFill())
                    {
                        if (pType == PrintType.FitImage || pType == PrintType.FillImage)
                        {
                            img = DotImageHelper.GetResampledVariableImage(sourceFileName,
                                this.Product.PixelWidth, this.Product.PixelHeight, this.Product.VariableMaxSize);
                        }
                    }
                }

                bool doOverlayImage = NeedOverlayImage();
                // Auto color is applied here only when the output profile cannot do it itself and
                // the acquisition order asks for it.
                bool doAutoCorrection = (!opAdp.SupportsAutoColor() && this.AcquisitionOrder.ApplyAutoCorrection);

                // apply output profile
                ArrayList cList = new ArrayList();

                if (this.ProductOutputProfile != null)
                {
                    OutputProfile opInfo = this.ProductOutputProfile.OutputProfile;
                    if (opInfo != null)
                    {
                        // Each adjustment is queued only when its value is non-zero, so a neutral
                        // profile adds no commands and, with openOnlyIfNeed, opens no image.
                        if (opInfo.Brightness != 0 || opInfo.Contrast != 0)
                        {
                            cList.Add(new BrightnessContrastCommand(opInfo.Brightness, opInfo.Contrast));
                        }

                        if (opInfo.Saturation != 0)
                        {
                            // Saturation and gamma are offsets from 1, e.g. a profile saturation
                            // of 0.2 becomes a factor of 1.2.
                            cList.Add(new SaturationCommand(1 + opInfo.Saturation));
                        }

                        if (opInfo.Red != 0 || opInfo.Green != 0 || opInfo.Blue != 0)
                        {
                            cList.Add(new AdjustChannelCommand(false, opInfo.Red, opInfo.Green, opInfo.Blue));
                        }

                        if (opInfo.Gamma != 0)
                        {
                            cList.Add(new GammaCommand(1 + opInfo.Gamma));
                        }
                    }
                }

                if (img == null)
                {
                    // The source is opened as is when no print type built an image and some
                    // processing is pending, or when an image was requested unconditionally.
                    if (!openOnlyIfNeed || doOverlayImage || doAutoCorrection || cList.Count > 0)
                    {
                        img = new AtalaImage(sourceFileName);
                    }
                }

                // Applied in this order: auto color, then overlay, then the profile commands in
                // the order they were queued.
                if (doAutoCorrection)
                {
                    new AutoColorCommand().ApplyToImage(img);
                }

                if (doOverlayImage) OverlayImage(img);

                if (cList.Count > 0)
                {
                    foreach (ImageCommand cmd in cList)
                    {
                        try
                        {
                            // Some commands return a new image and others change the image in
                            // place, so the result replaces img only when it is not null. A
                            // command that throws is skipped, and the remaining commands still
                            // run.
                            AtalaImage tmp = cmd.ApplyToImage(img);
                            img = (tmp != null) ? tmp : img;
                        }
                        catch { }
                    }
                }

                // The resolution is stamped from the product's DPI, so the saved JPEG carries the
                // print size in inches.
                if (img != null) img.Resolution = new Atalasoft.Imaging.Dpi(product.DpiX, product.DpiY, ResolutionUnit.Inch);

                return img;
            }
        }

		/// <summary>
		/// Depends on WorkingOrder, not on the acquisition order, and is true only for Prints
		/// orders of Normal or Event products whose configured overlay file exists.
		/// </summary>
		private bool NeedOverlayImage() 
		{ 
			return
				(WorkingOrder.OrderType == OrderType.Prints) &&
				(WorkingOrder.ProductType == ProductType.Normal || WorkingOrder.ProductType == ProductType.Event) &&
				File.Exists(Settings.Current.OverlayTopImagePath);
		}
		
		private void OverlayImage(AtalaImage img)
		{
			using (AtalaImage imgTop = new AtalaImage(Settings.Current.OverlayTopImagePath))
			{
				// Centers the overlay, e.g. a 1000x800 image with a 200x100 overlay puts its
				// top-left corner at (400, 350).
				int y = img.Height / 2 - imgTop.Height / 2;
				int x = img.Width / 2 - imgTop.Width / 2;
                OverlayCommand cmd = new OverlayCommand(imgTop, new System.Drawing.Point(x, y));
                cmd.ApplyToImage(img);
			}
		}

		/// <summary>
		/// Builds a new order from the acquisition order with a new id, number and date, adds a
		/// single copy of this line, copies the image file, saves the order and processes it
		/// synchronously.
		/// </summary>
		public void Process()
        {
            Order orderMaster = this.AcquisitionOrder;
            Order newOrder = (Order)XpoHelper.Clone(orderMaster, false);
            newOrder.Oid = Guid.NewGuid();
            newOrder.OrderNumber = Order.GetNewOrderNumber();
            newOrder.OrderDate = DateTime.Now;
            OrderLine newOrderLine = new OrderLine();
            newOrderLine.Oid = Guid.NewGuid();
            // AcquisitionOrder must be assigned before the File.Copy below, because the copy's
            // FileName is null until then.
            newOrderLine.AcquisitionOrder = newOrder;
            newOrderLine.LocalFileName = this.localFileName;
            newOrderLine.OrigFileName = this.origFileName;
            newOrderLine.Quantity = this.quantity;
            newOrderLine.Product = this.product;
            // Copies the image into the new order's images folder, overwriting any file already
            // there.
            File.Copy(this.FileName, newOrderLine.FileName, true);
            newOrder.OrderLines.Add(newOrderLine);
            newOrder.CalcFixFee();
			newOrder.Save();
            newOrder.Process(OrderProcessType.Sync, null);
		}

        /// <summary>
        /// A product print type other than Fit or Fill always wins. A Fit or Fill product type is
        /// overridden by the acquisition order's type unless that type is Default. Without a
        /// product, the result is Default.
        /// </summary>
        public PrintType GetPrintType()
        {
            if (this.Product != null)
            {
                PrintType productPrintType = this.Product.PrintType;
                if (!DomainHelper.IsPrintTypeFitOrFill(productPrintType))
                    return productPrintType;

                PrintType orderPrintType = this.AcquisitionOrder.PrintType;
                if (orderPrintType == PrintType.Default)
                    return productPrintType;

                return orderPrintType;
            }
            return PrintType.Default;
        }

        #region General Templates Methods

        /// <summary>
        /// The page is located from this line's position and the total number of lines in the
        /// acquisition order; the result is null without a template manager.
        /// </summary>
        public Page GetPage()
        {
            TemplateManager tm = product.GetTemplateManager();
            if (tm != null)
            {
                return tm.GetPageByPosition(position, this.acquisitionOrder.OrderLines.Count);
            }
            return null;
        }

        public PageTemplate GetPageTemplate()
        {
            return GetPageTemplateById(pageTemplateId);
        }

        /// <summary>
        /// An invalid id or a missing template manager gives null; otherwise the template is looked
        /// up within the order's composition style.
        /// </summary>
        private PageTemplate GetPageTemplateById(string pageTemplateId)
        {
            if (CommonHelper.IsValidString(pageTemplateId))
            {
                TemplateManager tm = product.GetTemplateManager();
                if (tm != null)
                {
                    return tm.GetPageTemplateById(this.AcquisitionOrder.CompositionStyleName, pageTemplateId);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list sorted by z-order, so callers can reorder it without touching the
        /// persistent collection; reversed returns the same list in the opposite order.
        /// </summary>
        private ArrayList GetPageItems(XPCollection items, bool reversed)
        {
            if (items != null)
            {
                ArrayList lst = new ArrayList(items);
                lst.Sort(new OrderPageItemZOrderComparer());
                if (reversed) lst.Reverse();
                return lst;
            }
            return new ArrayList();
        }

        public ArrayList GetPageImages(bool reversed)
        {
            return GetPageItems(this.PageImages, reversed);
        }

        public ArrayList GetPageImages()
        {
            return GetPageImages(false);
        }

        public ArrayList GetPageTexts(bool reversed)
        {
            return GetPageItems(this.PageTexts, reversed);
        }

        public ArrayList GetPageTexts()
        {
            return GetPageTexts(false);
        }

        /// <summary>
        /// Counts only the images whose IsValid check passes, so empty template slots are excluded.
        /// </summary>
        public int GetNoOfValidPageImages()
        {
            int count = 0;
            ArrayList images = GetPageImages();
            foreach (OrderPageImage image in images)
            {
                if (image.IsValid()) count++;
            }

            return count;
        }

        /// <summary>
        /// The result can be negative, e.g. 2 filled images and a template with 4 slots give -2. An
        /// unknown template id gives 0.
        /// </summary>
        public int GetNoOfPageImagesToRemove(string newPageTemplateId)
        {
            TemplateManager tm = this.Product.GetTemplateManager();
            string compStyleName = this.acquisitionOrder.CompositionStyleName;
            PageTemplate newPageTemplate = tm.GetPageTemplateById(compStyleName, newPageTemplateId);
            if (newPageTemplate != null)
            {
                return GetNoOfValidPageImages() - newPageTemplate.GetNoOfImages();
            }

            return 0;
        }

        /// <summary>
        /// Does nothing when the id is unchanged or the template cannot be found. Otherwise it
        /// snapshots the filled images and texts, deletes all old page items, creates the new
        /// template's items, and refills them from the snapshot.
        /// </summary>
        public void ApplyPageTemplate(string newPageTemplateId)
        {
            if (newPageTemplateId != this.pageTemplateId)
            {
                PageTemplate newTemplate = GetPageTemplateById(newPageTemplateId);
                if (newTemplate != null)
                {
                    ArrayList pageImagesToRemove = new ArrayList();
                    ArrayList pageTextsToRemove = new ArrayList();

                    Hashtable pageTextsByItemId = new Hashtable();

                    ArrayList removedImages = new ArrayList();
                    foreach (OrderPageImage pageImage in GetPageImages())
                    {
                        if (pageImage.IsValid())
                        {
                            string linkedTextContent = string.Empty;
                            OrderPageText linkedText = pageImage.GetLinkedText();
                            // The linked text's content travels with the image snapshot and is
                            // cleared on the old item.
                            if (linkedText != null && linkedText.IsValid())
                            {
                                linkedTextContent = linkedText.Content;
                                linkedText.Clear();
                            }

                            // Orientation comes from the slot's thumbnail, not from the source
                            // file.
                            Size size = Atalasoft.Imaging.Codec.RegisteredDecoders.GetImageInfo(pageImage.ThumbFilePath).Size;
                            bool isVertical = size.Height > size.Width;

                            RemovedImageFromPageTemplateInfo removedImage = new RemovedImageFromPageTemplateInfo(
                                pageImage.FileName, linkedTextContent, pageImage.Angle, pageImage.Mask, isVertical);

                            removedImages.Add(removedImage);
                        }
                        // Every old image is deleted, including empty ones; only the filled ones
                        // were snapshotted above.
                        pageImagesToRemove.Add(pageImage);
                    }

                    foreach (OrderPageText text in GetPageTexts())
                    {
                        if (text.IsValid())
                        {
                            // When several texts share an item id, only the first valid one in
                            // z-order is kept; later duplicates are ignored.
                            if (!pageTextsByItemId.Contains(text.PageItemId))
                            {
                                pageTextsByItemId.Add(text.PageItemId, text.Content);
                            }
                        }
                        pageTextsToRemove.Add(text);
                    }

                    XpoHelper.DeletePageItems(this.PageImages, pageImagesToRemove);
                    XpoHelper.DeletePageItems(this.PageTexts, pageTextsToRemove);
                    this.pageTemplateId = newPageTemplateId;
                    // Texts are created before images, so each new image's linked-text lookup runs
                    // after the new text items exist. Matching item ids get their old content
                    // back; all others get the template's default text.
                    if (newTemplate.Texts != null)
                    {
                        foreach (PageText text in newTemplate.Texts)
                        {
                            OrderPageText orderPageText = new OrderPageText();
                            orderPageText.PageItemId = text.ItemId;
                            if (pageTextsByItemId.Contains(text.ItemId))
                            {
                                orderPageText.Content = System.Convert.ToString(pageTextsByItemId[text.ItemId]);
                            }
                            else
                            {
                                orderPageText.Content = text.DefaultText;
                            }
                            this.PageTexts.Add(orderPageText);
                        }
                    }

                    if (newTemplate.Images != null)
                    {
                        // Slots left without an association stay empty, and when there are more
                        // snapshots than slots, the extra snapshots are dropped.
                        Hashtable removedImagesAssociation = GetRemovedImagesAssociations(removedImages, newTemplate.Images);

                        foreach (PageImage image in newTemplate.Images)
                        {
                            OrderPageImage orderPageImage = new OrderPageImage();
                            orderPageImage.PageItemId = image.ItemId;
                            RemovedImageFromPageTemplateInfo info = removedImagesAssociation[image] as RemovedImageFromPageTemplateInfo;
                            if (info != null)
                            {
                                orderPageImage.FileName = info.FileName;
                                orderPageImage.Mask = info.Mask;
                                orderPageImage.Angle = info.Angle;
                                string linkedTextContent = info.LinkedTextContent;
                                if (CommonHelper.IsValidString(linkedTextContent))
                                {
                                    OrderPageText tb = orderPageImage.GetLinkedText();
                                    if (tb != null) tb.Content = linkedTextContent;
                                }
                            }
                            this.PageImages.Add(orderPageImage);
                        }
                    }

                    // A single save after all the deletions and additions.
                    this.Save();
                }
            }
        }

        /// <summary>
        /// Greedy pairing in snapshot order. Each snapshot takes the first free slot with the same
        /// orientation, or else the first free slot of any orientation. For example, snapshots
        /// [vertical, horizontal] with slots [horizontal, vertical] pair the first snapshot with
        /// the second slot and the second snapshot with the first slot.
        /// </summary>
        private Hashtable GetRemovedImagesAssociations(ArrayList removedImages, Array pageTemplateImages)
        {
            Hashtable hash = new Hashtable();
            foreach (RemovedImageFromPageTemplateInfo removedImage in removedImages)
            {
                PageImage toAssociate = null;
                foreach (PageImage image in pageTemplateImages)
                {
                    if (!hash.ContainsKey(image))
                    {
                        // A slot is vertical only when its height strictly exceeds its width,
                        // which matches how the snapshots were classified.
                        bool imageIsVertical = image.Height > image.Width;
                        if (imageIsVertical == removedImage.IsVertical)
                        {
                            toAssociate = image;
                            break;
                        }
                    }
                }

                if (toAssociate == null)
                {
                    foreach (PageImage image in pageTemplateImages)
                    {
                        if (!hash.ContainsKey(image))
                        {
                            toAssociate = image;
                            break;
                        }
                    }
                }

                if (toAssociate != null)
                {
                    hash.Add(toAssociate, removedImage);
                }
            }

            return hash;
        }

        /// <summary>
        /// Precedence, highest first: page template background, the line's own PageBackground, the
        /// order's composition background, then the style background. The result is null without a
        /// template manager or when all of them are empty.
        /// </summary>
        public string GetBackground()
        {
            TemplateManager tm = product.GetTemplateManager();
            if (tm != null)
            {
                PageTemplate pt = GetPageTemplate();
                if (pt != null && CommonHelper.IsValidString(pt.Background)) return pt.Background;
                if (CommonHelper.IsValidString(this.PageBackground)) return this.PageBackground;
                if (CommonHelper.IsValidString(this.acquisitionOrder.CompositionBackground)) return this.acquisitionOrder.CompositionBackground;

                TemplateStyle ts = tm.GetStyle(this.acquisitionOrder.CompositionStyleName);
                if (ts != null && CommonHelper.IsValidString(ts.Background))
                    return ts.Background;
            }
            return null;
        }

        /// <summary>
        /// True only when the page allows a template change and the page's template group has at
        /// least one template for one more filled image.
        /// </summary>
        public bool CanAddImageToPage()
        {
            Page page = GetPage();
            if (page.CanChangePageTemplate)
            {
                int newNoOfImages = GetNoOfValidPageImages() + 1;
                TemplateManager tm = product.GetTemplateManager();
                if (tm != null)
                {
                    ArrayList pageTemplates = tm.GetPageTemplatesByNoOfImages(this.AcquisitionOrder.CompositionStyleName, newNoOfImages, page.PageTemplateGroup);
                    return pageTemplates.Count > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts the orientations of the filled images plus the new one, picks the first template
        /// with exactly those counts, or else the first template for that image count, applies it,
        /// and puts the new image into the slots left empty.
        /// </summary>
        public void AddImageToPage(ICompositionImage image)
        {
            TemplateManager tm = product.GetTemplateManager();
            if (tm != null)
            {
                int newNoOfImages = GetNoOfValidPageImages() + 1;
                Page page = GetPage();
                ArrayList pageTemplates = tm.GetPageTemplatesByNoOfImages(this.AcquisitionOrder.CompositionStyleName, newNoOfImages, page.PageTemplateGroup);
                if (pageTemplates.Count > 0)
                {
                    int newNoOfVerticalImages = 0, newNoOfHorizontalImages = 0;
                    foreach (OrderPageImage orderPageImage in GetPageImages())
                    {
                        if (orderPageImage.IsValid())
                        {
                            string thumbFileName = orderPageImage.ThumbFilePath;
                            // Filled images whose thumbnail file is missing are not counted in
                            // either orientation.
                            if (File.Exists(thumbFileName))
                            {
                                Size size = Atalasoft.Imaging.Codec.RegisteredDecoders.GetImageInfo(thumbFileName).Size;
                                // Here a square image counts as vertical, because only width
                                // strictly greater than height is horizontal.
                                if (size.Width > size.Height) newNoOfHorizontalImages++; else newNoOfVerticalImages++;
                            }
                        }
                    }

                    if (image.Width > image.Height) newNoOfHorizontalImages++; else newNoOfVerticalImages++;

                    PageTemplate matchingTemplate = null;

                    foreach (PageTemplate template in pageTemplates)
                    {
                        int noOfVerticalImages = 0, noOfHorizontalImages = 0;
                        if (template.Images != null)
                        {
                            foreach (PageImage pi in template.Images)
                            {
                                if (pi.Width > pi.Height) noOfHorizontalImages++; else noOfVerticalImages++;
                            }
                        }
                        if (noOfVerticalImages == newNoOfVerticalImages && noOfHorizontalImages == newNoOfHorizontalImages)
                        {
                            matchingTemplate = template;
                            break;
                        }
                    }

                    // When no template matches the orientation mix, the first template for that
                    // image count is used.
                    if (matchingTemplate == null && pageTemplates.Count > 0)
                        matchingTemplate = pageTemplates[0] as PageTemplate;

                    if (matchingTemplate != null)
                    {
                        ApplyPageTemplate(matchingTemplate.PageTemplateId);
                        foreach (OrderPageImage orderPageImage in GetPageImages())
                        {
                            // ApplyPageTemplate has refilled the carried-over images, so the slots
                            // still empty receive the new image; with an unchanged template id, no
                            // change is applied first.
                            if (!orderPageImage.IsValid())
                            {
                                orderPageImage.FileName = image.FileName;
                                orderPageImage.Angle = image.Angle;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Margins and gutter come from the acquisition order's product, not from this line's
        /// product. The area left inside them is then fitted to the template's aspect via
        /// GetInnerRect, or filled via GetOuterRect.
        /// </summary>
        public System.Drawing.Rectangle GetValidPageRect(System.Drawing.Size templateMaxSize, System.Drawing.Size productPixelSize)
        {
			// get the margins in pixels
            Product prd = this.acquisitionOrder.Product;
            int marginTop = CommonHelper.CalcPixel(prd.CompositionPageTopMargin, prd.DpiY);
            int marginBottom = CommonHelper.CalcPixel(prd.CompositionPageBottomMargin, prd.DpiY);
            int marginLeft = CommonHelper.CalcPixel(prd.CompositionPageLeftMargin, prd.DpiX);
            int marginRight = CommonHelper.CalcPixel(prd.CompositionPageRightMargin, prd.DpiX);

			// apply page gutter, if any
            if (prd.CompositionPageGutter > 0)
			{
                // Position 0 is page 1, so an even position is an odd page number and uses the
                // odd-page gutter position.
                bool oddPage = this.position % 2 == 0;
                GutterPosition gp = oddPage ? prd.CompositionOddPageGutterPosition : prd.CompositionEvenPageGutterPosition;
				switch (gp)
				{
					case GutterPosition.Top:
                        marginTop += CommonHelper.CalcPixel(prd.CompositionPageGutter, prd.DpiY);
						break;
					case GutterPosition.Bottom:
                        marginBottom += CommonHelper.CalcPixel(prd.CompositionPageGutter, prd.DpiY);
						break;
					case GutterPosition.Left:
                        marginLeft += CommonHelper.CalcPixel(prd.CompositionPageGutter, prd.DpiX);
						break;
					case GutterPosition.Right:
                        marginRight += CommonHelper.CalcPixel(prd.CompositionPageGutter, prd.DpiX);
						break;
				}
			}

			int marginX = marginLeft + marginRight;
			int marginY = marginTop + marginBottom;

			// For example, a 1000x800 product with 50-pixel margins on every side gives (50, 50,
			// 900, 700).
			Rectangle wholeRect = new Rectangle(
                marginLeft, marginTop, productPixelSize.Width - marginX, productPixelSize.Height - marginY);

            if (prd.CompositionPrintType == CompositionPrintType.Fit)
            {
                return CommonHelper.GetInnerRect(wholeRect, templateMaxSize);
            }
            else
            {
                return CommonHelper.GetOuterRect(wholeRect, templateMaxSize);
            }
        }

        #endregion

		#endregion
	}

	/// <summary>
	/// Sorts lines in ascending Position order.
	/// </summary>
	public sealed class OrderLinePositionComparer : IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			// The subtraction gives a negative, zero or positive result for ascending order.
			return ((OrderLine)x).Position - ((OrderLine)y).Position;
		}

		#endregion
	}

    /// <summary>
    /// Compares OrigFileName values case-insensitively, so "B.jpg" and "b.jpg" compare equal.
    /// </summary>
    public sealed class OrderLineOrigFileNameComparer : IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            return string.Compare(((OrderLine)x).OrigFileName, ((OrderLine)y).OrigFileName, true);
        }

        #endregion
    }
}
