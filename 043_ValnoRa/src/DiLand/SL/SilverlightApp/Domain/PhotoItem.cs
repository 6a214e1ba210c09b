/*
 * Represents one photo in an order, wrapping a source image and a set of JPEG files derived from
 * it in the order directory, each named from Id plus a suffix: -F full copy, -R tiny, -T
 * thumbnail, -OT original thumbnail, -U and -UR updated versions. FullLoad runs Copy, ReadExif and
 * GenerateTiny in that order under a lock. ReadExif fills the pixel size and angle, or sets Error,
 * which later steps check before doing any work. GenerateUpdateTinyFile reapplies the editing
 * Commands to the tiny image to refresh the thumbnail, and RenderToFile produces the final output
 * from the full copy. Property notifications are posted to the UI dispatcher, so they arrive
 * asynchronously.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.Serialization;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Media;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.Base;
using ValnoRa.DiLand.SL.ServerInterface;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
	/// <summary>
	/// Only [DataMember] members are serialized, so OrderDirectory, OriginalFile, Product, Error,
	/// Loaded and IsCloned are not part of the contract and must be restored separately after
	/// deserialization.
	/// </summary>
	[DataContract]
    public class PhotoItem : INotifyPropertyChanged
    {

		/// <summary>
		/// Every derived file path joins this directory with Id, so it must be set before any file
		/// property or load method is used.
		/// </summary>
		public DirectoryInfoEx OrderDirectory;
		/// <summary>
		/// Maximum size passed when building the -R tiny image; ThumbMaxSize is used for the -T
		/// thumbnail built from it.
		/// </summary>
		public static readonly int TinyMaxSize = 900;
		public static readonly int ThumbMaxSize = 300;

        private Rect cropRect;
        /// <summary>
        /// Set only after a successful read, so ReadExif runs again after any earlier attempt that
        /// failed.
        /// </summary>
        private bool hasReadExif;
        private int quantity = 1;
        private Visibility productQuantityVisibility;
        private Visibility setQuantityVisibility;

        /// <summary>
        /// A null originalFile leaves OriginalFile and Name null. OriginalClonedImageId starts
        /// equal to the new Id, so an uncloned item refers to itself.
        /// </summary>
        public PhotoItem(string originalFile, DirectoryInfoEx orderDirectory)
        {
			if(originalFile != null) 
				OriginalFile = new FileInfoEx(originalFile);
            OrderDirectory = orderDirectory;
            Id = Guid.NewGuid().ToString();
            OriginalClonedImageId = Id;
            CompositionOrderItemId = String.Empty;
            Quantity = 1;
			if (OriginalFile != null) 
				Name = OriginalFile.Name;
            Commands = new List<ImageCommand>();
            ApplyCrop = true;
            setQuantityVisibility = Visibility.Collapsed;
        }

		[DataMember]
		public CompositionOrderItem CompositionOrderItem { get; set; }

		[DataMember]
		public string FrameId { get; set; }

		/// <summary>
		/// Maps the EXIF orientation codes for plain rotations to degrees: for example, 6 gives 90.
		/// Every other value, including the mirrored codes, gives 0.
		/// </summary>
		private int ConvertOrientationToAngle(ushort orientation)
		{
			switch (orientation)
			{
				case 6:
					return 90;
				case 3:
					return 180;
				case 8:
					return 270;

			}

			return 0;
		}

		[DataMember]
		public int Angle { get; set; }

		[DataMember]
        public bool ApplyCrop { get; set; }

        [DataMember]
        public List<ImageCommand> Commands { get; set; }

		[DataMember]
		public string CompositionOrderItemId { get; set; }


		[DataMember]
		public Rect CropRect {
			get { return cropRect; }
			set { cropRect = value; }
		}

		/// <summary>
		/// Reads the value of the first Filter command, or 0 when there is none. SetFilter keeps at
		/// most one Filter command in the list.
		/// </summary>
		public int CurrentFilterId
		{
			get 
			{
				var filter = Commands.FirstOrDefault(x => x.Effect == ImageEffect.Filter);
				if (filter != null)
					return (int)filter.Value;

				return 0;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
        [DataMember]
        public DateTime DateTaken { get; set; }
        public bool Error { get; private set; }
        /// <summary>
        /// For example, a directory named "Order1" gives "Order1/" followed by the GUID in Id.
        /// </summary>
        public string FlexyImageRefId { 
			get
			{
				return OrderDirectory.Name + "/" + Id;
				}
		}

        public FileInfoEx FullFile { get { return OrderDirectory.GetChildFile(Id + "-F.jpg"); } }
		
		[DataMember]
		public string Id { get; set; }
		
		[DataMember]
		public string OriginalClonedImageId { get; set; }

		public bool IsCloned { get; set; }

        /// <summary>
        /// Uses a strict comparison, so a square image such as 300x300 counts as vertical.
        /// </summary>
        public bool IsHorizontal
        {
            get { return PixelWidth > PixelHeight; }
        }

		[DataMember]
        public bool IsSelected { get; set; }

        public bool IsVertical
        {
            get { return !IsHorizontal; }
        }

        public bool Loaded { get; set; }

        [DataMember]
        public string Name { get; set; }
        public FileInfoEx OriginalFile { get; set; }
        public FileInfoEx OriginalThumbFile { get { return OrderDirectory.GetChildFile(Id + "-OT.jpg"); } }

		[DataMember]
		public PaperType PaperType { get; set; }


		public string PaperTypeName 	{ 
			get 
			{ 
				return PaperType.ToString();
			} 
		}
        
		[DataMember]
		public int PixelHeight { get; set; }

		[DataMember]
		public int PixelWidth { get; set; }
        public int Position { get; set; }

        /// <summary>
        /// Builds a new element on every read. An item with a composition gets a 300x300 render of
        /// its first page. Otherwise it gets the thumbnail, with a yellow frame over it showing the
        /// crop when that applies.
        /// </summary>
        public FrameworkElement PreviewControl
        {
            get
            {
				if(CompositionOrderItem != null) 
				{
					var vb = CompositionOrderItem.Composition.Pages.First().RenderToPreviewElement(new Size(300,300));
					return new Viewbox(){Child = vb};
				}
				var bs = Thumbnail;
				
				Image img = new Image() { Source = bs};
                // Without a product, a tiny file, a valid image or crop enabled, there is no crop
                // to show, so the bare image is returned.
                if (Product == null || !TinyFile.Exists || Error || !ApplyCrop || CompositionOrderItem != null)
                    return img;


                var grid = new Grid();
                var rect = new Border()
                               {
                                   BorderBrush = new SolidColorBrush(Colors.Yellow), 
                                   BorderThickness = new Thickness(3)
                               };

                grid.Children.Add(img);
                grid.Children.Add(rect);

                // The image's actual size is known only after layout, so the frame is recomputed
                // on every resize. cropRect, in source pixels, is scaled to the displayed image
                // size. It is then shifted by the offset of the image's area inside the grid.
                grid.SizeChanged += (sender, e) =>
                                        {
                                            var r =
                                                SizeUtils.GetReducedRect(
                                                    new Rect(0, 0, PixelWidth, PixelHeight),
                                                    new Rect(0, 0, img.ActualWidth, img.ActualHeight),
                                                    cropRect, false);

                                            var inner = SizeUtils.GetInnerRect(new Rect(0, 0, grid.ActualWidth, grid.ActualHeight),
                                                                               
                                                                               new Size(img.ActualWidth,
                                                                                        img.ActualHeight));

                                            rect.HorizontalAlignment = HorizontalAlignment.Left;
                                            rect.VerticalAlignment = VerticalAlignment.Top;
                                            rect.Margin = new Thickness(r.Left + inner.Left, r.Top + inner.Top, 0, 0);
                                            rect.Width = r.Width;
                                            rect.Height = r.Height;
                                        };

				
                return grid;
            }
        }

		public Product Product { get; set; }

		[DataMember]
		public string ProductId { get; set; }


		public string ProductName
		{
			get { return Product != null ? Product.Name : String.Empty; }
		}

		public Visibility ProductQuantityVisibility
		{
			get { return productQuantityVisibility; }
			set { productQuantityVisibility = value; OnPropertyChanged("ProductQuantityVisibility"); }
		}

		[DataMember]
		public int Quantity {
			get {return quantity; }
			set { 
				// Negative values are clamped: -3 stores 0. The event is raised only when the
				// stored value really changes.
				var newQuantity = Math.Max(0, value);
				if (quantity != newQuantity) {
					quantity = newQuantity;
					OnPropertyChanged("Quantity"); }
				}
		}

        public string SessionId { get; set; }

		public Visibility SetQuantityVisibility
		{
			get { return setQuantityVisibility; }
			set { setQuantityVisibility = value; OnPropertyChanged("SetQuantityVisibility"); }
		}

		public FileInfoEx ThumbFile { get { return OrderDirectory.GetChildFile(Id + "-T.jpg"); } }

        /// <summary>
        /// An item in error shows the Error.png resource, and an item with no -T file yet shows
        /// NotYetLoadedImage.png. OnLoad makes the bitmap read the whole stream during EndInit, so
        /// the file can be closed straight away by the using block.
        /// </summary>
        public BitmapSource Thumbnail
        {
            get
            {
                if (Error)
                    return new BitmapImage(new Uri("/ValnoRa.DiLand.SL.SilverlightApp;component/Error.png", UriKind.Relative));

                var bitmap = new BitmapImage();
                if (ThumbFile.Exists)
                    using (var fs = File.OpenRead(ThumbFile.FullName))
                        { bitmap.BeginInit(); bitmap.CacheOption = BitmapCacheOption.OnLoad; bitmap.StreamSource = fs; bitmap.EndInit(); }
				else
					return new BitmapImage(new Uri("/ValnoRa.DiLand.SL.SilverlightApp;component/NotYetLoadedImage.png", UriKind.Relative));

                return bitmap;
            }
        }

        public FileInfoEx TinyFile { get { return OrderDirectory.GetChildFile(Id + "-R.jpg"); } }
        public FileInfoEx UpdateTinyFile { get { return OrderDirectory.GetChildFile(Id + "-U.jpg"); } }
        private FileInfoEx UpdateReducedFile { get { return OrderDirectory.GetChildFile(Id + "-UR.jpg"); } }

        /// <summary>
        /// The clone gets a new Id and copies of whichever derived files exist, renamed to its own
        /// Id. Only IsCloned, OriginalClonedImageId and Name are carried over, so Commands, crop,
        /// Angle and Product start from the constructor defaults. OriginalFile must be non-null.
        /// </summary>
        public PhotoItem Clone()
        {
            var clone = new PhotoItem(OriginalFile.FullName, OrderDirectory)
                            {

                                IsCloned = true, 
                                OriginalClonedImageId = this.Id, 
                                Name = this.Name
                            };
			if (ThumbFile.Exists)
				ThumbFile.CopyTo(clone.ThumbFile.FullName, true);

			if (OriginalThumbFile.Exists)
				OriginalThumbFile.CopyTo(clone.OriginalThumbFile.FullName, true);

			if (TinyFile.Exists)
				TinyFile.CopyTo(clone.TinyFile.FullName, true);

			// When a full copy exists, the clone reads from its own copy rather than the shared
			// source.
			if (FullFile.Exists)
				{
				FullFile.CopyTo(clone.FullFile.FullName, true);
                clone.OriginalFile = clone.FullFile;
				}

            return clone;
        }

        /// <summary>
        /// Copies the source into the -F file once. OriginalFile is then redirected to that copy,
        /// so later reads use the file in the order directory.
        /// </summary>
        public void Copy()
        {
            if (Error)
                return;

            if (!FullFile.Exists)
            {
                File.Copy(OriginalFile.FullName, FullFile.FullName, true);
                OriginalFile = FullFile;
            }
        }

        /// <summary>
        /// The order matters. ReadExif sets the Angle that GenerateTiny rotates by, and it may set
        /// Error, which makes GenerateTiny return early. Locking the instance keeps two loads of
        /// the same item from running at once.
        /// </summary>
        public void FullLoad()
		{
			lock (this)
			{
	            Copy();

	            ReadExif();

	            GenerateTiny();
			}
        }

        public void GenerateTiny()
        {
            if (Error)
                return;

            Copy();

            // If either file is missing, both are rebuilt. The tiny image is made from the source,
            // rotated by Angle and limited to 900. The thumbnail is made from the tiny image,
            // limited to 300. The -OT file gets a copy of the tiny image.
            if (!File.Exists(TinyFile.FullName) || !File.Exists(ThumbFile.FullName))
            {
                LeadtoolsImagingUtils.PrepareImage(OriginalFile.FullName, TinyFile.FullName,
                                                   new ImageCorrection(){Angle = Angle, MaxSize = TinyMaxSize});

                LeadtoolsImagingUtils.PrepareImage(TinyFile.FullName, ThumbFile.FullName,
                                                   new ImageCorrection() { MaxSize = ThumbMaxSize });

                File.Copy(TinyFile.FullName, OriginalThumbFile.FullName, true);
            }

            OnPropertyChanged("Thumbnail");
            OnPropertyChanged("PreviewControl");

            Loaded = true;
        }

        /// <summary>
        /// Applies a copy of Commands to the unchanged -R file, writing the result to -U, then
        /// rebuilds -T from -U and copies -U to -UR. Because -R itself is never overwritten, each
        /// call starts again from the unedited reduced image. Nothing happens if -R does not exist
        /// yet.
        /// </summary>
        public void GenerateUpdateTinyFile()
        {
            if (Error)
                return;

			if (File.Exists(TinyFile.FullName))
			{
				var ic = new ImageCorrection()
				{
					Commands = Commands.ToList()
				};

				LeadtoolsImagingUtils.PrepareImage(TinyFile.FullName, UpdateTinyFile.FullName, ic);
				LeadtoolsImagingUtils.PrepareImage(UpdateTinyFile.FullName, ThumbFile.FullName,
												   new ImageCorrection() { MaxSize = ThumbMaxSize });

				File.Copy(UpdateTinyFile.FullName, UpdateReducedFile.FullName, true);
				
				OnPropertyChanged("Thumbnail");
				OnPropertyChanged("PreviewControl");
			}
        }

    

        /// <summary>
        /// Gives the first user-image element on the composition's first page its own copy of the
        /// list, so later edits to Commands do not reach it.
        /// </summary>
        public void CopyImageCommandToComposition()
        {
            if (CompositionOrderItem != null)
            {
                var page = CompositionOrderItem.Composition.Pages.First();
                var imageItem = page.Items.OfType<FlexyImage>().FirstOrDefault(x => x.ImageSource == FlexyImageSource.UserImage);
                if (imageItem != null)
                    imageItem.Commands = Commands.ToList();
            }

        }




        /// <summary>
        /// Returns Size.Empty when there is no product.
        /// </summary>
        public Size GetCropSize()
        {
            var size = Size.Empty;
            if (Product != null)
                size = Product.GetCropSize();

            return size;
        }

        /// <summary>
        /// Posting through the dispatcher lets load methods raise notifications from worker
        /// threads. The handler is read when the posted delegate runs, not when this method is
        /// called.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, 
						new PropertyChangedEventArgs(propertyName));
            });
        }

        /// <summary>
        /// Runs only until one read succeeds. An image reported with width 0 is marked as an error
        /// and the method returns at once. Any exception also sets Error, zeroes Quantity and
        /// deselects the item.
        /// </summary>
        public void ReadExif()
        {
            if (hasReadExif)
                return;

            try
            {
                var imageInformation = LeadtoolsImagingUtils.GetImageInformation(OriginalFile.FullName);
                if (imageInformation.Width == 0)
                {
                    Error = true;
                    OnPropertyChanged("Thumbnail");
                    OnPropertyChanged("PreviewControl");

                    return;
                }

                Angle = imageInformation.ExifRotation;
                DateTaken = imageInformation.DateTaken;

                // For a 90 or 270 degree rotation the stored sizes are swapped, so the pixel size
                // matches the upright image: 4000x3000 rotated 90 gives PixelWidth 3000 and
                // PixelHeight 4000.
                if ((imageInformation.ExifRotation == 90) || (imageInformation.ExifRotation == 270))
                {
                    PixelWidth = imageInformation.Height;
                    PixelHeight = imageInformation.Width;
                }
                else
                {
                    PixelWidth = imageInformation.Width;
                    PixelHeight = imageInformation.Height;
                }
                // The embedded EXIF thumbnail serves as the -T file until GenerateTiny produces a
                // proper one.
                if(!ThumbFile.Exists)
                    LeadtoolsImagingUtils.ExtractEmbeddedThumbnail(OriginalFile.FullName, ThumbFile.FullName);

                hasReadExif = true;
            }
            catch (Exception)
            {
                Error = true;
                Quantity = 0;
            }

            if (Error)
            {
                IsSelected = false;
                OnPropertyChanged("IsSelected");
            }
            
            OnPropertyChanged("Thumbnail");
            OnPropertyChanged("PreviewControl");
        }

        /// <summary>
        /// Renders from the -F file into filename. The output is limited to the larger of the
        /// product's width and height, so Product must be set.
        /// </summary>
        public void RenderToFile(string filename)
        {
            List<ImageCommand> commands = Commands.ToList();

            // In this mode red-eye removal is always applied at render time even though the
            // preview never showed it. An existing RemoveRedEye command gets its value set to 1;
            // otherwise one is appended.
            if (DiLandApp.Core.Settings.AutoRedEyeCorrectionMode == AutoRedEyeCorrectionMode.EnabledWithoutPreview)
            {
                var r = commands.FirstOrDefault(c => c.Effect == ImageEffect.RemoveRedEye);
                if (r == null)
                    commands.Add(new ImageCommand(ImageEffect.RemoveRedEye, 1));
                else
                    r.Value = 1;
            }

            var ic = new ImageCorrection()
                         {
                             Angle = Angle,
                             MaxSize = Math.Max(Product.Width, Product.Height),
                             Commands = commands
                         };

            // Crop values are truncated to integers: an X of 10.7 becomes 10.
            if (ApplyCrop)
				ic.CropRect = new ValnoRa.Base.Imaging.Int32Rect((int)cropRect.X, (int)cropRect.Y, (int)cropRect.Width, (int)cropRect.Height);

			LeadtoolsImagingUtils.PrepareImage(FullFile.FullName, filename, ic);
        }

	    /// <summary>
	    /// With no product, or an empty crop size, the crop covers the whole image. Otherwise it is
	    /// set to the inner rectangle of the crop size within the image bounds.
	    /// </summary>
	    public void ResetCrop()
		{
			var cropSize = Size.Empty;
			if (Product != null)
				cropSize = Product.GetCropSize();

			if (cropSize.IsEmpty)
				cropRect = new Rect(0, 0, PixelWidth, PixelHeight);
			else
				cropRect = SizeUtils.GetInnerRect(new Rect(0, 0, PixelWidth, PixelHeight), cropSize, true);
        }

        /// <summary>
        /// Removes every Filter command. A filterId of 0 or less therefore clears the filter. A
        /// positive one is inserted at the front of the list.
        /// </summary>
        public void SetFilter(int filterId)
        {
            Commands.RemoveAll(x => x.Effect == ImageEffect.Filter);

            if(filterId > 0)
                Commands.Insert(0, new ImageCommand(ImageEffect.Filter, filterId));
        }

        public override string ToString()
        {
            return "" + Name + "-" + "IsSelected: " + IsSelected + "Qty: " + Quantity + "IsCloned: " + IsCloned + "Error: " + Error;
        }
    }
}
