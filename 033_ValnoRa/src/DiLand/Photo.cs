/*
 * Manages one picture or folder entry for a photo workspace. It copies the source file into a
 * shared working folder under per-instance GUID names, then derives a smaller "tiny" copy and a
 * thumbnail from that copy, optionally reusing files from a _Cache folder beside the source.
 * Rotation is held as a pending angle that is applied to the thumb file at once and baked into the
 * full and tiny copies only on request. Size properties combine the lazily read source size with
 * the angle and the crop region. The thumb file is guarded by one lock object, which is also
 * exposed so outside code can share it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections;

using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing;
using Atalasoft.Imaging.ImageProcessing.Effects;
using Atalasoft.Imaging.ImageProcessing.Transforms;
using Atalasoft.Imaging.Metadata;

using ValnoRa.Common;
using ValnoRa.Extensions.Atalasoft.DotImage;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Summary description for Photo.
	/// </summary>
	public class Photo : ICompositionImage
	{
		/// <summary>
		/// JPEG quality used for every re-save this class makes when the caller supplies none
		/// (thumb rotation, pixel-format conversion, demo text).
		/// </summary>
		private const int defaultJpegQuality = 90;

		#region Member variable definitions

		private string folder;
		private string originalImagePath;
		private string fullImagePath;
		private string tinyImagePath;
		private string thumbImagePath;

		private string cacheTinyImagePath;
		private string cacheThumbImagePath;

		private int number;
		private int pageNumber;

		/// <summary>
		/// The GUID string is the suffix of every working file name, so several photos can share
		/// one folder, and clones of the same source still get distinct files.
		/// </summary>
		private string photoId = Convert.ToString(Guid.NewGuid());
		private int copies = 1;
		private long length = 0;
		private bool hasThumb = false;
		private bool loaded = false;
		private bool hasError = false;

		private Size tinyImageSize;
		private Size thumbImageSize;
		/// <summary>
		/// Size.Empty means "not read yet"; ReadOriginalImageSize fills it once under
		/// originalImageSizeSyncObject.
		/// </summary>
		private Size originalImageSize = Size.Empty;
		/// <summary>
		/// Set when this photo was made from another one; Caption and CreateAndLoadOriginalPhoto
		/// then follow it back to that photo's source path.
		/// </summary>
		private Photo originalPhoto = null;

		private bool inOrder = false;
		private bool isDirectory = false;
		private string caption = null;
		private bool isBackDirectory = false;
	
		private int angle = 0;
		/// <summary>
		/// Once true, EXIF is never consulted again, so an angle set by a clone or by Rotate is not
		/// overwritten by the file's orientation tag.
		/// </summary>
		private bool angleRead = false;

		/// <summary>
		/// Serializes every write to the thumb file: resampling, rotation, the EXIF callback and
		/// the cache copy.
		/// </summary>
		private object thumbSyncObject = new object();
		private Rectangle cropRegion = Rectangle.Empty;

		private PhotoCommandList commands = new PhotoCommandList();

		private object originalImageSizeSyncObject = new object();

		#endregion
		
		#region Constructors

		/// <summary>
		/// Builds only paths and creates no file. For folders no cache paths are built, so
		/// cacheTinyImagePath and cacheThumbImagePath stay null and only Load and GenerateFastThumb
		/// would need them.
		/// </summary>
		public Photo(PhotoType photoType, string folder, string originalImagePath, 
			Size tinyImageSize, Size thumbImageSize)
		{
			this.folder = folder;
			this.originalImagePath = originalImagePath;
			this.tinyImageSize = tinyImageSize;
			this.thumbImageSize = thumbImageSize;

			isDirectory = (photoType == PhotoType.Directory);
			
			fullImagePath = GetImageName(folder, "Full-");
			tinyImagePath = GetImageName(folder, "Tiny-");
			thumbImagePath = GetImageName(folder, "Thumb-");

			// Cache entries are named after the source file without its extension and sit under
			// _Cache/Tinies and _Cache/Thumbs next to the source.
			if (!isDirectory)
			{
				string folderWithImage = Path.GetDirectoryName(originalImagePath);
				string fileName = Path.GetFileNameWithoutExtension(originalImagePath);
				cacheTinyImagePath = CommonHelper.CombinePaths(folderWithImage, "_Cache", "Tinies", fileName);
				cacheThumbImagePath = CommonHelper.CombinePaths(folderWithImage, "_Cache", "Thumbs", fileName);
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// For example, the prefix "Thumb-" and the id "abc…" give "&lt;folder&gt;/Thumb-abc…",
		/// with no file extension.
		/// </summary>
		private string GetImageName(string folder, string prefix)
		{
			string fileName = string.Format("{0}{1}", prefix, photoId);
			return Path.Combine(folder, fileName);
		}

		/// <summary>
		/// Reads the rotation from the source's EXIF once; any failure is swallowed, angle keeps
		/// its value and angleRead stays false, so the next call tries again.
		/// </summary>
		private void ReadAngleIfNeed()
		{
			try
			{
				if (!angleRead)
				{
					MetadataContainer container = new MetadataContainer(originalImagePath, 0, (ImageFileIOEventHandler)null);
					angle = DotImageHelper.GetAngleFromExifData(container.ExifData);
					angleRead = true;
				}
			}
			catch
			{
			}
		}

		#endregion

		#region Public mothods

		/// <summary>
		/// Takes the quickest thumb source: a cached thumb file, or else the thumbnail embedded in
		/// the EXIF data, which arrives through ExifGetThumbnail while the metadata is read.
		/// hasThumb is set only if the thumb file then exists. If no file appears and nothing
		/// throws, hasThumb keeps its earlier value.
		/// </summary>
		public bool GenerateFastThumb()
		{
			try
			{
				if (File.Exists(cacheThumbImagePath))
				{
					lock (thumbSyncObject)
					{
						File.Copy(cacheThumbImagePath, this.ThumbImagePath, true);
					}
				}
				else
				{
					ReadAngleIfNeed();
					// The angle must be known before the handler runs, because ExifGetThumbnail
					// rotates the thumb by it.
					ImageFileIOEventHandler thumbkHandler = new ImageFileIOEventHandler(this.ExifGetThumbnail);
					// load metadata so we get events
					MetadataContainer container = new MetadataContainer(originalImagePath, 0, thumbkHandler);
				}
				if (File.Exists(this.ThumbImagePath))
				{
					hasThumb = true;
				}
			}
			catch
			{
				hasThumb = false;
			}
			return HasThumb;
		}

		/// <summary>
		/// Builds the thumb from the tiny copy, not from the full image, so Load must have produced
		/// the tiny file first. Any failure returns false and leaves hasThumb unchanged.
		/// </summary>
		public bool GenerateThumb()
		{
			try
			{
				lock(thumbSyncObject)
				{
					ResampleImage(tinyImagePath, thumbImagePath, thumbImageSize, false);
					// Rotating by 90 or 270 swaps the sides, so a thumb that fitted a 160x120 box
					// comes out 120x160 and is resampled again to fit the box.
					if (angle > 0)
					{
						RotateImage(thumbImagePath, defaultJpegQuality, angle);
						ResampleImage(thumbImagePath, thumbImagePath, thumbImageSize, false);
					}
				}
				hasThumb = true;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Lazy and thread-safe: only the first caller reads the header, so whichever path is
		/// passed first decides the cached size. Load passes the full copy, and later calls through
		/// OriginalImageSize pass the source.
		/// </summary>
		private void ReadOriginalImageSize(string path)
		{
			lock(this.originalImageSizeSyncObject)
			{
				if (this.originalImageSize == Size.Empty)
				{
					this.originalImageSize = RegisteredDecoders.GetImageInfo(path).Size;
				}
			}
		}

		public Size OriginalImageSize
		{
			get
			{
				ReadOriginalImageSize(this.originalImagePath);
				return this.originalImageSize;
			}
		}

		/// <summary>
		/// Size after the pending rotation: with angle 90 or 270 an 800x600 source reports 600x800,
		/// while 0 or 180 keeps 800x600.
		/// </summary>
		public Size CurrentImageSize
		{
			get 
			{
				Size size = this.OriginalImageSize;
				if ((this.angle % 180) == 0)
				{
					return size;
				}
				else
				{
					return new Size(size.Height, size.Width);
				}
			}
		}

		/// <summary>
		/// The crop region, when set, wins outright and is not swapped for the angle; otherwise
		/// this is the rotated size.
		/// </summary>
		public Size OutputImageSize
		{
			get 
			{
				if (cropRegion != Rectangle.Empty)
				{
					return this.cropRegion.Size;
				}
				else 
				{
					return this.CurrentImageSize;
				}
			}
		}

		/// <summary>
		/// Copies the source to the full path, then, unless copyOnly, makes the tiny copy and the
		/// thumb, taking either from the cache when useCache allows. Returns false only when the
		/// copy fails and the source is also gone. A source that exists but can't be processed
		/// still counts as loaded, with hasError set and copies set to 0, so CanSelect rejects it.
		/// </summary>
		public bool Load(bool copyOnly, bool addDemoText, bool useCache)
		{
			try
			{
				File.Copy(originalImagePath, this.fullImagePath, true);
				FileInfo fileInfo = new FileInfo(fullImagePath);
				length = fileInfo.Length;
				// File.Copy carries the source's attributes over, so a read-only flag is cleared
				// here; later in-place saves such as rotation overwrite this file.
				fileInfo.Attributes = FileAttributes.Normal;
				ReadAngleIfNeed();
				// Reading from the local copy primes the cached size before OriginalImageSize
				// would read the source path.
				ReadOriginalImageSize(fullImagePath);
				if (!copyOnly)
				{
					if (useCache && File.Exists(this.cacheTinyImagePath))
					{
						File.Copy(this.cacheTinyImagePath, this.tinyImagePath, true);
					}
					else
					{
						this.ResampleImage(this.fullImagePath, this.tinyImagePath, this.tinyImageSize, addDemoText);
					}

					// When a cached thumb exists, no thumb is made here; GenerateFastThumb copies
					// it from the cache instead. A fresh thumb is copied into the cache only when
					// useCache is set.
					if (!useCache || !File.Exists(this.cacheThumbImagePath))
					{
						this.GenerateThumb();
						if (useCache)
						{
							File.Copy(this.thumbImagePath, this.cacheThumbImagePath, true);
						}
					}
				}
				loaded = true;
			}
			catch
			{
				// An exception part-way through can leave some working files written; only the
				// flags are adjusted.
				if (File.Exists(this.originalImagePath))
				{
					loaded = true;
					this.hasError = true;
					copies = 0;
				}
				else
				{
					loaded = false;
				}
			}
			return loaded;
		}

		/// <summary>
		/// Replaces originalPhoto with a freshly loaded copy that has this photo's angle, crop and
		/// commands, built without the cache and without demo text.
		/// </summary>
		public void CreateAndLoadOriginalPhoto()
		{
			string path = this.OriginalImagePath;
			// Chained copies always point at the first source, never at an intermediate working
			// copy.
			if (this.originalPhoto != null)
			{
				path = this.originalPhoto.OriginalImagePath;
			}
			this.originalPhoto = new Photo(PhotoType.File, this.folder, path, this.tinyImageSize, this.thumbImageSize);
			this.originalPhoto.Angle = this.angle;
			// Marking the angle as read keeps Load's ReadAngleIfNeed from replacing the copied
			// angle with the EXIF value.
			this.originalPhoto.angleRead = true;

			this.originalPhoto.CropRegion = this.cropRegion;
			// A new list, so adding to or removing from either photo's commands doesn't touch the
			// other; the PhotoCommand items themselves are shared, since ArrayList copies
			// references.
			this.originalPhoto.Commands = new PhotoCommandList(this.commands);

			this.originalPhoto.Load(false, false, false);
		}

		/// <summary>
		/// Loads an independent copy of the source, then overwrites its freshly made working, tiny
		/// and thumb files with this photo's, so the clone shows the current edited state.
		/// File.Copy throws if this photo's tiny or thumb file is missing.
		/// </summary>
		public Photo ClonePhoto()
		{
			Photo newPhoto = new Photo(PhotoType.File, this.folder, this.OriginalImagePath, this.tinyImageSize, this.thumbImageSize);
			newPhoto.Angle = this.angle;
			newPhoto.angleRead = true;
			newPhoto.CropRegion = this.cropRegion;
			newPhoto.Commands = new PhotoCommandList(this.commands);
			newPhoto.Load(false, false, false);
			if (File.Exists(this.WorkingImagePath))
			{
				File.Copy(this.WorkingImagePath, newPhoto.WorkingImagePath, true);
			}
			//copy tiny and thumb images
			File.Copy(this.tinyImagePath, newPhoto.tinyImagePath, true);
			File.Copy(this.thumbImagePath, newPhoto.thumbImagePath, true);
			return newPhoto;
		}

		public bool CanSelect()
		{
			return (!isDirectory && !hasError);
		}

		/// <summary>
		/// Rotates the JPEG in place: the file at path is replaced with the rotated pixels at the
		/// given quality.
		/// </summary>
		private void RotateImage(string path, int jpegQuality, int angle)
		{
			//Load the jpeg into an AtalaImage
			AtalaImage img = new AtalaImage(path);
			try
			{
				//Create and apply a rotate command
				ImageCommand rotateCmd = new RotateCommand((double)angle);
				// The command returns a new image; img now refers to the rotated one, which the
				// finally block disposes.
				img = rotateCmd.ApplyToImage(img);
				// now size is ok

				//save changes
				JpegEncoder encoder = new JpegEncoder(jpegQuality);
				img.Save(path, encoder, null);
			}
			finally
			{
				//Make sure we clean up our AtalaImage
				img.Dispose();
				img = null;
			}
		}

		/// <summary>
		/// Bakes the pending angle into the full and tiny files, then rebuilds the thumb from the
		/// rotated tiny copy. Does nothing for angle 0 or for negative values.
		/// </summary>
		public void ApplyRotationToImages(int jpegQuality)
		{
			if (angle > 0)
			{
				if (File.Exists(this.fullImagePath))
				{
					this.RotateImage(this.fullImagePath, jpegQuality, angle);
				}
				if (File.Exists(this.tinyImagePath))
				{
					this.RotateImage(this.tinyImagePath, jpegQuality, angle);
				}
				// The reset must come before GenerateThumb, which would otherwise rotate the
				// already rotated tiny copy a second time.
				angle = 0;
				this.GenerateThumb();
				CommonHelper.CollectGC();
			}
		}

		/// <summary>
		/// Bakes the angle only into the full file; the tiny and thumb files are left alone. angle
		/// is reset only if the file existed, so a missing full copy keeps the rotation pending.
		/// </summary>
		public void ApplyRotationToFullImage(int jpegQuality)
		{
			if (angle > 0)
			{
				if (File.Exists(this.fullImagePath))
				{
					this.RotateImage(this.fullImagePath, jpegQuality, angle);
					angle = 0;
				}
				CommonHelper.CollectGC();
			}
		}

		/// <summary>
		/// Adds to the pending angle and rotates the thumb file by just the delta, because the
		/// thumb already shows the earlier rotation. For example, angle 270 plus -90 becomes 270 +
		/// 270 = 540, and 540 % 360 = 180.
		/// </summary>
		public void Rotate(int angleToAdd)
		{
			// This maps a single negative turn into 0..359, so the modulo result is never
			// negative; -90 becomes 270.
			if (angleToAdd < 0)
			{
				angleToAdd += 360;
			}
			angle = (angle + angleToAdd) % 360;
			CommonHelper.CollectGC();
			lock(thumbSyncObject)
			{
				RotateImage(thumbImagePath, defaultJpegQuality, angleToAdd);
			}
		}

		/// <summary>
		/// The commands are given the source's size as the full size, even when img is a smaller
		/// copy.
		/// </summary>
		public AtalaImage ApplyCommands(AtalaImage img)
		{
			return PhotoCommandHelper.ApplyCommands(img, this.OriginalImageSize, this.commands);
		}

		/// <summary>
		/// Scales to fit a square of maxSize while keeping the aspect ratio. A landscape 800x600
		/// with maxSize 160 gives scale 0.75 and 160x120; a portrait 600x800 gives scale 1.333 and
		/// 120x160.
		/// </summary>
		private Image GetResampledImage(Image img, int maxSize)
		{
			int width = maxSize;
			int height = maxSize;

			double scale = Convert.ToDouble(img.Height) / Convert.ToDouble(img.Width);
			if (scale < 1)
			{
				height = Convert.ToInt32(width * scale);
			}
			else
			{
				width = Convert.ToInt32(height / scale);
			}

			// GDI+ can't draw on a Bitmap with an indexed pixel format, so such sources throw
			// here, and the caller's catch falls back to the DotImage path.
			Bitmap bitmap = new Bitmap(width, height, img.PixelFormat);
			using(Graphics gr = Graphics.FromImage(bitmap))
			{
				gr.DrawImage(img, 0, 0, bitmap.Width, bitmap.Height);
			}
			return bitmap;
		}

		/// <summary>
		/// GDI+-based resampling that writes a JPEG whatever the source format. Any exception
		/// returns false so ResampleImage can retry with DotImage.
		/// </summary>
		private bool TryFastResampleImage(string sourcePath, string destPath, Size size)
		{
			try
			{
                using(Image img = ImageFast.FromFile(sourcePath))
				{
					// A source already inside the box is copied unchanged instead of being
					// re-encoded.
					if ((img.Size.Height <= size.Height) 
						&& (img.Size.Width <= size.Width))
					{
						if (sourcePath != destPath)
						{
							File.Copy(sourcePath, destPath, true);
						}
						return File.Exists(destPath);
					}

					// Chooses which box side limits the result. For a 160x120 box (ratio 1.333),
					// an 800x600 image (1.333) is limited by width and becomes 160x120, while a
					// 600x800 image (0.75 < 1.333) is limited by height, gets maxSize 120 and
					// becomes 90x120.
					int maxSize = size.Width;
					double imgScale = Convert.ToDouble(img.Width) / Convert.ToDouble(img.Height);
					double destScale = Convert.ToDouble(size.Width) / Convert.ToDouble(size.Height);
					if (imgScale < destScale)
					{
						maxSize = size.Height;
					}
					using(Image destImg = GetResampledImage(img, maxSize))
					{
						destImg.Save(destPath, ImageFormat.Jpeg);
					}
				}
				return File.Exists(destPath);
			}
			catch(Exception) 
			{
				return false;
			}
		}

		/// <summary>
		/// DotImage variant with the same maxSize choice as TryFastResampleImage; it writes a JPEG
		/// with the encoder's default quality.
		/// </summary>
		private void ResampleImage(AtalaImage img, string destPath, Size size)
		{
			int maxSize = size.Width;
			double imgScale = Convert.ToDouble(img.Width) / Convert.ToDouble(img.Height);
			double destScale = Convert.ToDouble(size.Width) / Convert.ToDouble(size.Height);
			if (imgScale < destScale)
			{
				maxSize = size.Height;
			}
			ImageCommand resample = new ResampleCommand(maxSize);
			using(AtalaImage resimg = resample.ApplyToImage(img))
			{
				resimg.Save(destPath, new JpegEncoder(), null);
			}
		}

		/// <summary>
		/// Tries the fast GDI+ path first, unless demo text is wanted, then falls back to DotImage.
		/// The fallback may rewrite sourcePath as a 24-bit JPEG when its pixel format is
		/// unsupported, and it stamps demo text into sourcePath, not into destPath. From Load that
		/// source is the full copy; from GenerateThumb it is the tiny copy.
		/// </summary>
		private void ResampleImage(string sourcePath, string destPath, Size size, bool addDemoText)
		{
			bool res = false;
			if (!addDemoText)
			{
				res = this.TryFastResampleImage(sourcePath, destPath, size);
			}
			
			if (!res)
			{
				AtalaImage img = new AtalaImage(sourcePath);
				try
				{
					// convert unsupported formats to bgr24
					if (!DotImageHelper.IsPixelFormatSupported(img))
					{
						// The converted image is saved over the source and reloaded, so img is
						// disposed and replaced before any further use.
						using (AtalaImage resaveImg = img.GetChangedPixelFormat(Atalasoft.Imaging.PixelFormat.Pixel24bppBgr))
						{
							resaveImg.Save(sourcePath, new JpegEncoder(defaultJpegQuality), null);
						}
						img.Dispose();
						img = new AtalaImage(sourcePath);
					}

					// check for need for resampling
					if ((img.Size.Height <= size.Height) 
						&& (img.Size.Width <= size.Width))
					{
						if (sourcePath != destPath)
						{
							File.Copy(sourcePath, destPath, true);
						}
					}
					else
					{
						this.ResampleImage(img, destPath, size);
					}

					// The text is added after destPath was written, so only the file at sourcePath
					// gets it.
					if (addDemoText)
					{
						this.AddDemoText(img, sourcePath);
					}
				}
				finally
				{
					//Make sure we clean-up our AtalaImage
					img.Dispose();
					img = null;
				}
			}
		}

		/// <summary>
		/// Draws the word centered on a light box and saves the image over path.
		/// </summary>
		private void AddDemoText(AtalaImage img, string path)
		{
			using (Graphics gr = img.GetGraphics())
			{
				// The font size is 3% of the image width: a 1000-pixel-wide image gets a 30-point
				// font.
				int fontSize = 3 * img.Width / 100;
				using (Font font = new Font("Arial", fontSize, FontStyle.Italic))
				{

					SizeF sizeF = gr.MeasureString("Demo", font);
					int x = img.Width/2 - Convert.ToInt32(sizeF.Width)/2;
					int y = img.Height/2 - Convert.ToInt32(sizeF.Height)/2;
					gr.FillRectangle(Brushes.WhiteSmoke, x, y, sizeF.Width, sizeF.Height);
					gr.DrawString("Demo", font, Brushes.Crimson, x, y);
					img.Save(path, new JpegEncoder(defaultJpegQuality), null);
				}
			}
		}

		/// <summary>
		/// Called by MetadataContainer with an embedded thumbnail stream. It writes the thumb only
		/// if none exists, so a thumb already present is kept. Errors are swallowed, and
		/// GenerateFastThumb then decides from whether the file exists.
		/// </summary>
		private void ExifGetThumbnail(object sender, ImageStreamEventArgs e)
		{
			try
			{
				// we have a thumbnail, so now we can load it and create our thumb
				using(AtalaImage img = new AtalaImage(e.Stream))
				{
					lock(thumbSyncObject)
					{
						if (!File.Exists(thumbImagePath))
						{
							ResampleImage(img, thumbImagePath, thumbImageSize);
							if (angle > 0)
							{
								RotateImage(thumbImagePath, defaultJpegQuality, angle);
							}
						}
					}
				}
			}
			catch 
			{
			}
		}

		#endregion

		#region ICompositionImage members

		/// <summary>
		/// The generated working name, for example "Full-&lt;guid&gt;", not the source's file name.
		/// </summary>
		string ICompositionImage.FileName
		{
			get 
			{
				return Path.GetFileName(this.fullImagePath);
			}
		}

		/// <summary>
		/// Width and Height report the output size: the crop size if a crop is set, otherwise the
		/// rotated size.
		/// </summary>
		int ICompositionImage.Width
		{
			get 
			{
				return this.OutputImageSize.Width;
			}
		}

		int ICompositionImage.Height
		{
			get 
			{
				return this.OutputImageSize.Height;
			}
		}

		#endregion

		#region Public properties

		public string PhotoId
		{
			get { return this.photoId; }
		}

		public int Number
		{
			get { return this.number; }
			set { this.number = value; }
		}

		public int PageNumber
		{
			get { return this.pageNumber; }
			set { this.pageNumber = value; }
		}

		public int Copies
		{
			get { return this.copies; }
			set { this.copies = value; }
		}

		public string OriginalImagePath
		{
			get { return this.originalImagePath; }
		}

		public string FullImagePath
		{
			get { return this.fullImagePath; }
		}

		public string TinyImagePath
		{
			get { return this.tinyImagePath; }
		}

		/// <summary>
		/// The working copy is named from the tiny path with the suffix "_w" added by
		/// AppendSuffixToFileName; this class only copies it, in ClonePhoto.
		/// </summary>
		public string WorkingImagePath
		{
			get { return CommonHelper.AppendSuffixToFileName(this.tinyImagePath, "_w"); }
		}

		public string ThumbImagePath
		{
			get { return this.thumbImagePath;}
		}

		/// <summary>
		/// Returns null when the thumb is missing or unreadable. Image.FromFile keeps the file
		/// locked until the caller disposes the image, which can make later thumb writes fail.
		/// </summary>
		public Image GetThumb()
		{
			if (this.ThumbImagePath != string.Empty && File.Exists(this.ThumbImagePath))
			{
				try
				{
					return Image.FromFile(this.ThumbImagePath);
				}
				catch
				{
					return null;
				}	
			}
			else
			{
				return null;
			}
		}

		public long Length
		{
			get { return this.length; }
		}

		public bool HasThumb
		{
			get { return this.hasThumb; }
		}

		public bool Loaded
		{
			get { return this.loaded; }
		}

		public bool HasError
		{
			get { return this.hasError; }
		}

		public Photo OriginalPhoto
		{
			get { return this.originalPhoto; }
			set { this.originalPhoto = value; }
		}

		/// <summary>
		/// With no explicit caption, the source's file name is shown, taken from the first photo
		/// when this one has an originalPhoto.
		/// </summary>
		public string Caption
		{
			get 
			{
				if (caption == null)
				{
					string imagePath = this.OriginalImagePath;
					if (originalPhoto != null)
					{
						imagePath = originalPhoto.OriginalImagePath;
					}
					return Path.GetFileName(imagePath);
				}
				else
				{
					return this.caption;
				}
			}
			set { this.caption = value; }
		}

		public bool InOrder
		{
			get { return this.inOrder; }
			set { this.inOrder = value; }
		}

		public bool IsDirectory
		{
			get { return this.isDirectory; }
		}

		public bool IsBackDirectory
		{
			get { return this.isBackDirectory; }
			set { this.isBackDirectory = value; }
		}

		public bool IsNormalDirectory
		{
			get { return this.IsDirectory && !this.IsBackDirectory; }
		}

		public int Angle
		{
			get { return this.angle; }
			set { this.angle = value; }
		}

		/// <summary>
		/// Exposed so outside code can lock the same object while it reads or writes the thumb
		/// file.
		/// </summary>
		public object ThumbSyncObject
		{
			get { return this.thumbSyncObject; }
		}

		public Rectangle CropRegion
		{
			get { return this.cropRegion; }
			set { this.cropRegion = value; }
		}

		public PhotoCommandList Commands
		{
			get { return this.commands; }
			set { this.commands = value; }
		}

		/// <summary>
		/// The pending angle is not counted; only commands or a crop region make a photo count as
		/// changed.
		/// </summary>
		public bool Changed
		{
			get 
			{
				return ((this.commands != null) && (this.commands.Count > 0)) 
					|| (cropRegion != Rectangle.Empty); 
			}
		}

		#endregion

		#region ICompositionImage Members


		int ICompositionImage.Angle
		{
			get
			{
				return this.Angle;
			}
		}

		System.Collections.IList ICompositionImage.Commands
		{
			get
			{
				return this.commands;
			}
		}

		Rectangle ICompositionImage.CropRegion
		{
			get
			{
				return this.CropRegion;
			}
		}

		#endregion
	}
}
