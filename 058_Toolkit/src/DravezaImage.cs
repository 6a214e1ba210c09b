#region Using directives

using System;
using System.Drawing;
using LTU = Leadtools;
using LTI = Leadtools.ImageProcessing;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using System.IO;
#endregion

namespace Toolkit
{
	/// <summary>
	/// this class wraps the LeadTool RasterImage class
	/// </summary>
	public class DravezaImage : IDisposable, ICloneable 
	{
		#region objects
		/// <summary>
		/// The single raster this wrapper owns. Every public method reads or replaces it, and
		/// Dispose releases it.
		/// </summary>
		private LTU.RasterImage m_ltImage		= null;
		/// <summary>
		/// Each instance gets its own codecs object from InitLeadTools. Load, Save and the Jpeg
		/// quality option all go through it.
		/// </summary>
		private LTU.Codecs.RasterCodecs m_ltCodecs = null;

		//cree pour remplacer LTU.ImageFormat de LeadTool 17
		public enum EImageFormat
		{
			/// <summary>
			/// GetLTImageFormat maps these values to LEADTOOLS formats. Anything it does not list
			/// is saved as Jpeg.
			/// </summary>
			Jpg,
			Png,
			Gif,
			Tiff,
			Bmp,
			Jpeg2000
		};

		//code factor pour le calcul de la perte de qualité après sauvetage du fichier
		private int m_nJpgQualityFactor;
		#endregion

		/// <summary>
		/// Used to release the GDI bitmap handle that Bitmap.GetHbitmap creates in
		/// BitmapSourceProperty.
		/// </summary>
		[DllImport("gdi32.dll", SetLastError=true)]
		private static extern bool DeleteObject(IntPtr hObject);

		#region proprietes
		/// <summary>
		/// This property gets/sets the Image of the class
		/// </summary>
		public System.Drawing.Image ImageProperty
		{
			// Returns a new GDI+ image on each call, or null when nothing is loaded.
			get
			{
				if(m_ltImage != null)
					return m_ltImage.ConvertToGdiPlusImage();
				return null;
			}
			set
			{
				// Builds a new raster from the GDI+ image, so later changes to the value do not
				// reach this wrapper.
				m_ltImage = new LTU.RasterImage(value);
			}
		}

		/// <summary>
		/// This property gets the graphics related to this image
		/// </summary>
		public System.Drawing.Graphics GraphicsProperty
		{
			// Creates a new GDI+ graphics over the raster on each call, so drawing through it
			// changes this image.
			get
			{
				if(m_ltImage != null)
					return m_ltImage.CreateGdiPlusGraphics().Graphics;
				return null;
			}
		}

        /// <summary>
        /// Exposes the inner raster itself, not a copy. Commands run on it change this image.
        /// </summary>
        public dynamic LeadToolsImage
        {
            get
            {
                return m_ltImage; 
            }
        }

		/// <summary>
		/// Converts to a WPF ImageSource through an HBITMAP. Any failure along the way returns
		/// null.
		/// </summary>
		public System.Windows.Media.ImageSource BitmapSourceProperty
		{
			get
			{
				try
				{
					// The Bitmap copy is taken from a fresh GDI+ image made by ImageProperty.
					System.Drawing.Bitmap bitmap = new Bitmap(this.ImageProperty); 
					// GetHbitmap creates a GDI handle that the caller owns. It must be freed with
					// DeleteObject, or the handle leaks on every call.
					System.IntPtr hBitmap = bitmap.GetHbitmap();

					// CreateBitmapSourceFromHBitmap copies the pixels, so the handle can be
					// deleted right after this call.
					System.Windows.Media.ImageSource newImageSource = 
						System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
							hBitmap,
							System.IntPtr.Zero,
							System.Windows.Int32Rect.Empty,
							System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

					// The result of DeleteObject is ignored, so the source is returned even if the
					// delete fails.
					if(!DeleteObject(hBitmap))
					{
					}

					bitmap.Dispose();
					bitmap = null; 
					// Forces collection so the large intermediate bitmaps are released before
					// returning.
					GC.Collect(); 
					GC.WaitForPendingFinalizers(); 
					return newImageSource;
				}
				catch
				{
					// Any failure, including an empty wrapper, gives null instead of an exception.
					return null; 
				}
			}
		}

		/// <summary>
		/// This property gets the width of the image
		/// </summary>
		public int Width
		{
			get
			{
				// Width and Height are 0 when no image is loaded. ReadThumbnail relies on this to
				// detect a failed load.
				if(m_ltImage != null)
					return(m_ltImage.Width);
				return(0);
			}
		}

		/// <summary>
		/// This property gets the height of the image
		/// </summary>
		public int Height
		{
			get
			{
				if(m_ltImage != null)
					return(m_ltImage.Height);
				return(0);
			}
		}

		/// <summary>
		/// This property gets the quality factor of the jpeg saving
		/// </summary>
		public int JpgQualityFactor
		{
			// Passed to the codecs as the Jpeg QualityFactor on every Jpg save. InitLeadTools sets
			// it to 2.
			get { return (m_nJpgQualityFactor); }
			set { m_nJpgQualityFactor = value; }
		}
		#endregion

		#region constructeur
		/// <summary>
		/// default constructor
		/// </summary>
		public DravezaImage()
		{
			// Leaves the image empty. Call Load or CreateEmpty before using the effects.
			InitLeadTools();
		}

		/// <summary>
		/// constructor with an DravezaImage
		/// </summary>
		/// <param name="image"> Microsoft image to load</param>
		public DravezaImage(System.Drawing.Image image)
		{
			InitLeadTools();
			// Copies the GDI+ image into a new raster. The caller keeps ownership of the argument.
			m_ltImage = new LTU.RasterImage(image);
		}

		/// <summary>
		/// constructor ltImage
		/// </summary>
		/// <param name="ltImage">LeadTools image to load</param>
		public DravezaImage(object ltImage)
		{
			InitLeadTools();
			// Takes the raster as is, without copying, so this wrapper and the caller share it. A
			// non-raster argument throws InvalidCastException.
			m_ltImage = (LTU.RasterImage)ltImage;
		}

		/// <summary>
		/// contructor with a byte[]
		/// </summary>
		/// <param name="image"> byte[] to load</param>
		public DravezaImage(byte[] image, EImageFormat eImageFormat)
		{
			InitLeadTools();
			MemoryStream ms = new MemoryStream(image); 
			if(ms != null)
			{
				// The codecs detect the format from the bytes. The eImageFormat argument is not
				// read.
				m_ltImage = m_ltCodecs.Load(ms);
			}
			else
			{
				m_ltImage = null;
			}

		}

		/// <summary>
		/// contructor with a XML string 
		/// </summary>
		/// <param name="sXmlString">xml string to load</param>
		public DravezaImage(string sXmlString)
		{
			// Any failure, such as bad Base64 or undecodable bytes, leaves the image null instead
			// of throwing.
			try
			{
				InitLeadTools();
				// Strips the CDATA wrapper written by GetImageXmlString so that only the Base64
				// text is left.
				string sDecrypted = RemoveCDATA(sXmlString);
				
				// If nothing is left after stripping, no image is loaded.
				if(sDecrypted != "")
				{
					byte[] imageBytes = Encryption.Base64DecodeToBytes(sDecrypted);
					MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length); 
					m_ltImage = m_ltCodecs.Load(ms);
				}
				else
				{
					m_ltImage = null;
				}
			}
			catch
			{
				m_ltImage = null;
			}
		}
		#endregion

		#region LoadImage

		/// <summary>
		/// this method loads the given stream image
		/// </summary>
		/// <param name="s">the stream to load</param>
		/// <returns>the success of the loading</returns>
		public bool Load(System.IO.Stream s) { 
			try 
			{ 
				// On failure the previous image is kept and false is returned.
				m_ltImage = m_ltCodecs.Load(s);
				return true; 
			}
			catch { return false; } 
		}		

		/// <summary>
		/// this method loads the image from the given path
		/// </summary>
		/// <param name="sFilePath">the file path</param>
		/// <returns>the success of the loading</returns>
		public bool Load(string sFilePath) 
		{ 
			try 
			{ 
				// On failure the previous image is kept and false is returned.
				m_ltImage = m_ltCodecs.Load(sFilePath);
				return true; 
			}
			catch { return false; }
		}

		/// <summary>
		/// this method loads the image from the given path and aply the transparent effect
		/// </summary>
		/// <param name="sFilePath">the file path</param>
		/// <returns>the success of the loading</returns>
		public bool LoadTransparent(string sFilePath) 
		{ 
			try 
			{ 
				m_ltImage = m_ltCodecs.Load(sFilePath); 
				// Marks the raster as transparent. If the load throws, this line is never reached
				// and false is returned.
				m_ltImage.Transparent = true;
				return true; 
			}
			catch { return false; }
		}

		/// <summary>
		/// this method creates an empty image (fbv_Image) with a given size
		/// </summary>
		/// <param name="imageSize">size of the image to create</param>
		/// <param name="crBackground">the new image back ground</param>
		public void CreateEmpty(System.Drawing.Size imageSize, System.Drawing.Color crBackground, int DPI = 96)
		{
			// Always 24 bits per pixel, BGR order, top-left view, with no palette.
			m_ltImage = new LTU.RasterImage(LTU.RasterMemoryFlags.Conventional, 
				imageSize.Width, 
				imageSize.Height, 
				24, LTU.RasterByteOrder.Bgr, 
				LTU.RasterViewPerspective.TopLeft, 
				null, 
				(IntPtr)0, 
				0);

			if (m_ltImage != null)
			{
				// DRAVEZA requirement : The work resolution is always 96 dpi. If an image will be printed in a higher resolution, they want no deformation. 
				m_ltImage.XResolution = DPI; 
				// The resolution must be set before the fill so that later printing with UseDpi
				// gives the intended physical size. Example: 960 pixels at 96 DPI prints as 10
				// inches.
				m_ltImage.YResolution = DPI;

				LTU.RasterColor color = new LTU.RasterColor(crBackground);
				LTI.FillCommand ltCommand =
					new LTI.FillCommand()
					{
						Color = color
					};
				// Fills the whole new image with the background colour, because a freshly
				// allocated raster has no defined content.
				ltCommand.Run(m_ltImage);
			}
		}
		#endregion

		#region SaveImage

		/// <summary>
		/// this method gets the lenght in bytes of the specified image format
		/// </summary>
		/// <param name="eImageFormat">the image format</param>
		/// <returns>the buffer size</returns>
		public int GetSizeInBytes(EImageFormat eImageFormat)
		{
			// Measures the size by really encoding into memory. Any failure returns 0.
			try 
			{ 
				MemoryStream ms = new MemoryStream(); 
				this.Save(ms, eImageFormat);
				
				byte[] Buffer = ms.ToArray();
				ms.Close();
				return(Buffer.Length);
			}
			catch 
			{ 
				return(0); 
			} 
		}

		/// <summary>
		/// Produces "&lt;![CDATA[" + Base64 + "]]&gt;\n". The string constructor reverses this
		/// through RemoveCDATA.
		/// </summary>
		public string GetImageXmlString(EImageFormat eImageFormat)
		{
			try
			{
				string imageNode = "<![CDATA[";
				MemoryStream memoryStream = new MemoryStream();
				LTU.RasterImageFormat ltImageFormat;

				switch(eImageFormat)
				{
					// Jpeg2000 has no case in this switch and is written as Jpeg. On any failure
					// the method returns an empty string.
					case EImageFormat.Bmp:
						ltImageFormat = LTU.RasterImageFormat.Bmp;
						break;

					case EImageFormat.Gif:
						ltImageFormat = LTU.RasterImageFormat.Gif;
						break;

					case EImageFormat.Jpg:
						ltImageFormat = LTU.RasterImageFormat.Jpeg;
						break;

					case EImageFormat.Png:
						ltImageFormat = LTU.RasterImageFormat.Png;
						break;

					case EImageFormat.Tiff:
						ltImageFormat = LTU.RasterImageFormat.Tif;
						break;

					default:
						ltImageFormat = LTU.RasterImageFormat.Jpeg;
						break;
				}

				
				// Saved at 24 bits per pixel whatever the depth of the source image.
				m_ltCodecs.Save(m_ltImage, memoryStream, ltImageFormat, 24);
				// The stream is handed over as just written. Base64 turns every 3 bytes into 4
				// characters, so 3000 bytes become 4000 characters.
				imageNode += Encryption.Base64EncodeStream(memoryStream);
				imageNode += "]]>\n";

				memoryStream.Close();
				return (imageNode);			
			}
			catch
			{
				return ("");
			}
		}

		/// <summary>
		/// this method saves an image at the specified format
		/// </summary>
		/// <param name="sPath">path of the image to save</param>
		/// <param name="eImageFormat">Format to save the image</param>
		/// <param name="nBitPerPixels">ratio bit per pixel</param>
		/// <returns>the success of the operation</returns>
		public bool Save(string sPath, EImageFormat eImageFormat, int nBitPerPixels = 24)
		{

			try
			{
				//this means we want 100% color integrity inside the jpeg picture file, so the set quality must be to the max. 
				if (eImageFormat == EImageFormat.Jpg)
				{
					// The option lives on the shared codecs object, so it also stays in effect for
					// later saves through this instance.
					m_ltCodecs.Options.Jpeg.Save.QualityFactor = this.JpgQualityFactor;
				}
				
				// nBitPerPixels defaults to 24. Any failure is reported as false.
				m_ltCodecs.Save(m_ltImage, sPath, GetLTImageFormat(eImageFormat), nBitPerPixels);	
				return(true); 
			}
			catch(Exception)
			{ 
				return(false); 
			} 
		}

		/// <summary>
		/// this method saves an image at the specified format
		/// </summary>
		/// <param name="stream">Stream of the image to save</param>
		/// <param name="eImageFormat">Format to save the image</param>
		/// <returns>the success of the operation</returns>
		public bool Save(Stream stream, EImageFormat eImageFormat) 
		{ 
			try 
			{ 
				if (eImageFormat == EImageFormat.Jpg)
				{
					m_ltCodecs.Options.Jpeg.Save.QualityFactor = this.JpgQualityFactor;
				}
				// Same quality rule as the path overload.
				m_ltCodecs.Save(m_ltImage, stream, GetLTImageFormat(eImageFormat), 0);
				return(true); 
			}
			catch { return(false); } 
		}

		/// <summary>
		/// this method transforms an LTImage to a byte array
		/// </summary>
		/// <param name="eImageFormat">the target format</param>
		/// <returns>the byte array containing the image</returns>
		public byte[] ToByteArray(EImageFormat eImageFormat)
		{
			try
			{
				MemoryStream ms = new MemoryStream();
				// Null is returned when saving fails.
				if(Save(ms, eImageFormat))
					return(ms.ToArray());
				return(null);
			}
			catch
			{
				return(null);
			}
		}
		#endregion

		#region Effects

		/// <summary>
		/// this methods calculates the number of colors in the current image
		/// </summary>
		/// <returns>number of colors in the current image</returns>
		public int ColorCount()
		{
			// The count is 0 when no image is loaded.
			LTI.Color.ColorCountCommand commandColorCount = new LTI.Color.ColorCountCommand();
			if(m_ltImage != null)
			{
				commandColorCount.Run(m_ltImage);
				return(commandColorCount.ColorCount);
			}
			return(0);
		}
		#endregion
		#region effets combine
		/// <summary>
		/// this method combines the picture with another given picture 
		/// </summary>
		/// <param name="overlayImage">Image to combine</param>
		/// <param name="overlayImagePosition">position of the given image</param>
		/// <returns>combined image</returns>
		public DravezaImage CombineImages(DravezaImage overlayImage, Point overlayImagePosition)
		{
			// ORs the overlay onto a copy of this image at the given position. The returned
			// wrapper owns the result.
			LTI.CombineFastCommand cfCommand = new LTI.CombineFastCommand(); 

			DravezaImage combinedImage = this.GetCopy();
			if (combinedImage != null && overlayImage != null)
			{
				// Both the copy and this image are converted to the overlay's depth. The caller's
				// image therefore stays converted after the call.
				combinedImage.ChangeColorResolution(overlayImage.GetBitsPerPixel());
				this.ChangeColorResolution(overlayImage.GetBitsPerPixel());
				// The target area has the overlay's size, placed with its top-left corner at
				// overlayImagePosition.
				cfCommand.DestinationRectangle = new System.Drawing.Rectangle(overlayImagePosition,new System.Drawing.Size(overlayImage.Width,overlayImage.Height));
				cfCommand.SourcePoint =new Point(0, 0);
				cfCommand.Flags = LTI.CombineFastCommandFlags.OperationOr | LTI.CombineFastCommandFlags.Destination0;
				// The combine writes into a new raster built from the copy, not into this image's
				// pixels.
				cfCommand.DestinationImage = new LTU.RasterImage(combinedImage.LeadToolsImage);
				cfCommand.Run(overlayImage.LeadToolsImage);
			
				return new DravezaImage((object)cfCommand.DestinationImage); 
			}
			// Returns null when this image or the overlay is empty.
			return null;
		}

		/// <summary>
		/// Combine an image with a transparent (alpha) mask and does not change the base image 
		/// </summary>
		/// <param name="overlayImage">Image to combine</param>
		/// <param name="overlayImagePosition">position of the given image</param>
		/// <returns>combined image</returns>
		public DravezaImage CombineImagesTransparent(DravezaImage overlayImage, Point overlayImagePosition)
		{
			// Blends the overlay through its own alpha channel onto a clone of this image.
			LTI.CombineFastCommand cfCommand = new LTI.CombineFastCommand(); 

			if(overlayImage != null)
			{
				// This image is converted to the overlay's depth before it is cloned, so the
				// caller's image changes depth too.
				ChangeColorResolution(overlayImage.GetBitsPerPixel()); 

				DravezaImage combinedImage = this.GetCopy();
				if (combinedImage != null)
				{
					combinedImage.ChangeColorResolution(overlayImage.GetBitsPerPixel());
					cfCommand.DestinationRectangle = new System.Drawing.Rectangle(overlayImagePosition,new System.Drawing.Size(overlayImage.Width,overlayImage.Height));
					cfCommand.SourcePoint =new Point(0, 0);
					cfCommand.Flags = LTI.CombineFastCommandFlags.OperationOr | LTI.CombineFastCommandFlags.Destination0;

					cfCommand.DestinationImage = new LTU.RasterImage(combinedImage.LeadToolsImage);
					cfCommand.Run(overlayImage.LeadToolsImage);
					// FeatherAlphaBlend disposes the source and mask it is given. Here the source
					// is a clone of the overlay's raster, so the overlay passed in stays usable.
					// The base image is cloned first and stays unblended.
					LTU.RasterImage combined = FeatherAlphaBlend(overlayImage.LeadToolsImage.Clone(), overlayImage.CreateAlphaImage().LeadToolsImage, m_ltImage.Clone(), overlayImagePosition);
			
					return new DravezaImage((object)combined); 
				}
			}
			return null;
		}

		/// <summary>
		/// this methods combines this picture box with an alpha Image
		/// </summary>
		/// <param name="overlayImage">alpha image to combine</param>
		/// <param name="overlayImagePosition">position of the given image</param>
		/// <returns>combined image</returns>
		public DravezaImage CombineImagesMask(DravezaImage overlayImage, Point overlayImagePosition)
		{
			// Any exception, including a null overlay, returns null.
			try
			{
				LTI.CombineFastCommand cfCommand = new LTI.CombineFastCommand();

				// This image is converted to the overlay's depth, as in the other combine methods.
				this.ChangeColorResolution(overlayImage.GetBitsPerPixel());

				DravezaImage combinedImage = this.GetCopy();
				combinedImage.ChangeColorResolution(overlayImage.GetBitsPerPixel());
				cfCommand.DestinationRectangle = new System.Drawing.Rectangle(overlayImagePosition,new System.Drawing.Size(overlayImage.Width,overlayImage.Height));

				//from source
				cfCommand.SourcePoint =new Point(0, 0);
				// Takes the per-channel minimum of the overlay and the copy, so dark mask areas
				// darken the result.
				cfCommand.Flags = LTI.CombineFastCommandFlags.OperationMinimum;
				cfCommand.DestinationImage = new LTU.RasterImage(combinedImage.LeadToolsImage);
				cfCommand.Run(overlayImage.LeadToolsImage);
			
				return new DravezaImage((object)cfCommand.DestinationImage);
			}
			catch (Exception)
			{
				return null;
			}
		}


		/// <summary>
		/// this method cleans the alone crystals (eg) 
		/// </summary>
		/// <param name="nMedianValue">median factor inside 1-7</param>
		public void Median(int nMedianValue)
		{
			// The value is handed straight to the command. The summary gives 1 to 7 as the
			// intended range.
			LTI.Core.MedianCommand ltMedianCommand = new LTI.Core.MedianCommand(nMedianValue);
			if(m_ltImage != null)
			{
				ltMedianCommand.Run(m_ltImage);
			}
		}

		/// <summary>
		/// this method does a posterize on the current image
		/// </summary>
		/// <param name="nLevel">the levelbetween 2 and 255 where at 255 the size of the image </param>
		public void Posterize(int nLevel)
		{
			// The summary gives 2 to 255 as the intended range for the levels.
			LTI.Color.PosterizeCommand ltPosterizeCommand = new LTI.Color.PosterizeCommand();
			ltPosterizeCommand.Levels = nLevel;
			if(m_ltImage != null)
				ltPosterizeCommand.Run(m_ltImage);
		}

		/// <summary>
		/// Performs histogram equalization on a local portion of the image using a rectangular window.
		/// </summary>
		/// <param name="sType">the histogram equalization type</param>
		public void LocalHistogramEqualize(int nWidth, int nHeight, int nWidthExtension, int nHeightExtension, string sType)
		{
			if(m_ltImage != null)
			{
				// The window uses the given size and extensions, with no smoothing.
				LTI.Color.LocalHistogramEqualizeCommand command =
					new LTI.Color.LocalHistogramEqualizeCommand()
					{
						Width = nWidth, 
						Height = nHeight,
						WidthExtension = nWidthExtension,
						HeightExtension = nHeightExtension,
						Smooth = 0,
						Type = ((LTI.Color.HistogramEqualizeType) Enum.Parse(typeof(LTI.Color.HistogramEqualizeType), sType, true))
					};
	
				command.Run(m_ltImage);
			}
		}

		/// <summary>
		/// an array of three double values for each color. if the screen of the devoloper's pc looks too green or red....this will do automaticly as a filter
		/// ex: BalanceColors(new double[] { 1, 0.8, 1.2}, new double[] { 1, 1, 1}, new double[] { 1, 0.8, 1})
		/// </summary>
		/// <param name="listRed"></param>
		/// <param name="listGreen"></param>
		/// <param name="listBlue"></param>
		public void BalanceColors(double[] listRed, double[] listGreen, double[] listBlue)
		{
			LTI.Color.BalanceColorsCommand command = new LTI.Color.BalanceColorsCommand();
			// Each list needs at least three entries. Extra entries are ignored, and shorter or
			// null lists make the call do nothing.
			if (listRed != null && listGreen != null && listBlue != null && listRed.Length > 2 && listGreen.Length > 2 && listBlue.Length > 2)
			{
				command.RedFactor = new LTI.Color.BalanceColorCommandFactor(listRed[0], listRed[1], listRed[2]);
				command.GreenFactor = new LTI.Color.BalanceColorCommandFactor(listGreen[0], listGreen[1], listGreen[2]);
				command.BlueFactor = new LTI.Color.BalanceColorCommandFactor(listBlue[0], listBlue[1], listBlue[2]);
				command.Run(m_ltImage);
			}
		}

		/// <summary>
		///  blends an overlay image into a decoration image through a mask image
		/// </summary>
		/// <param name="overlayImage">image to blend (disposed afterwards)</param>
		/// <param name="MaskImage">mask image (disposed afterwards)</param>
		/// <param name="decorImage">image receiving the blend</param>
		/// <param name="overlayImagePosition">position of the overlay image</param>
		/// <returns>a copy of the blended image</returns>
		public static object FeatherAlphaBlend(dynamic overlayImage, dynamic MaskImage, dynamic decorImage, Point overlayImagePosition)
		{
			// Blends overlayImage into decorImage through MaskImage. decorImage is changed in
			// place, and a clone of it is returned.
			LTI.Effects.FeatherAlphaBlendCommand command = new LTI.Effects.FeatherAlphaBlendCommand();
			if (overlayImage != null && MaskImage != null && decorImage != null)
			{
				// The target area is the overlay's size at the given position.
				command.DestinationRectangle = new System.Drawing.Rectangle(overlayImagePosition.X, overlayImagePosition.Y, overlayImage.Width, overlayImage.Height);
				command.MaskImage = MaskImage;
				command.SourcePoint = new Point(0, 0);
				command.SourceImage = overlayImage;
				command.Run(decorImage);
				// The source and mask are disposed here, so callers must not use them after this
				// call.
				command.SourceImage.Dispose();
				command.MaskImage.Dispose();
				return decorImage.Clone();
			}
			// Returns null, and disposes nothing, when any of the three images is null.
			return null;
		}
		#endregion

		#region Transformations
		/// <summary>
		/// this method gets a copy of a kisimage
		/// </summary>
		/// <returns>a copied kisimage</returns>
		public DravezaImage GetCopy()
		{
			// Returns null rather than an empty wrapper when nothing is loaded.
			if(m_ltImage != null)
				return (DravezaImage)this.Clone();
			return(null);
		}

		/// <summary>
		/// This method crops an image
		/// </summary>
		/// <param name="NewRect">the rectangle to crop</param>
		public void Crop(System.Drawing.Rectangle NewRect)
		{
			// Clamps the rectangle into the image before cropping.
			if (m_ltImage != null)
			{
				if (NewRect.X < 0)
				{
					// X is kept in [0, Width - 1]. Example: on a 100-pixel-wide image, X = 150
					// becomes 99 and X = -5 becomes 0.
					NewRect.X = 0;
				}
				if (NewRect.X >= m_ltImage.Width)
				{
					if (m_ltImage.Width > 1)
					{
						NewRect.X = m_ltImage.Width - 1;
					}
					else
					{
						NewRect.X = 0;       
					}                    
				}

				if (NewRect.Y < 0)
				{
					NewRect.Y = 0;
				}
				if (NewRect.Y >= m_ltImage.Height)
				{
					if (m_ltImage.Height > 1)
					{
						NewRect.Y = m_ltImage.Height - 1;
					}
					else
					{
						NewRect.Y = 0;
					}
				}
				// Width and height are capped at the space left in the image after the offset.
				if (NewRect.Width > m_ltImage.Width - NewRect.X)
				{
					NewRect.Width = m_ltImage.Width - NewRect.X;
				}
				if (NewRect.Height > m_ltImage.Height - NewRect.Y)
				{
					NewRect.Height = m_ltImage.Height - NewRect.Y;
				}
				// Empty or negative sizes skip the crop. Errors from the command are swallowed.
				if (NewRect.Width > 0 && NewRect.Height > 0)
				{
					try
					{
						LTI.CropCommand command = new LTI.CropCommand(NewRect);
						command.Run(m_ltImage);
					}
					catch {}
				}
			}
		}

		/// <summary>
		/// this methos crops an image's white border
		/// </summary>
		public void AutoCrop(int nThreshold)
		{
			LTI.Core.AutoCropCommand command = new LTI.Core.AutoCropCommand();
			if(m_ltImage != null)
			{
				// The threshold is handed straight to the auto-crop command.
				command.Threshold = nThreshold;
				command.Run(m_ltImage);
			}
		}

		/// <summary>
		/// this method resizes an image
		/// </summary>
		/// <param name="nWidth">the new width of the image</param>
		/// <param name="nHeight">the new height of the image</param>
		public void Resize(int nWidth, int nHeight)
		{
			Resize(m_ltImage, nWidth, nHeight);
		}

		/// <summary>
		/// this method resizes the image keeping the aspect ratio
		/// </summary>
		/// <param name="nWidth">requested new width</param>
		/// <param name="nHeight">reqsuested new height</param>
		public void ResizeWithAspectRatio(int nWidth, int nHeight)
		{
			ResizeWithAspectRatio(m_ltImage, nWidth, nHeight);
		}

		/// <summary>
		/// this method resizes the image keeping the aspect ratio and using the width factor
		/// </summary>
		/// <param name="nWidth">requested new width</param>
		/// <param name="nHeight">reqsuested new height</param>
		public void ResizeWithAspectRatioUsingWidth(int nWidth, int nHeight)
		{
			ResizeWithAspectRatioUsingWidth(m_ltImage, nWidth, nHeight);
		}

		/// <summary>
		/// this method resizes the image keeping the aspect ratio and using the height factor
		/// </summary>
		/// <param name="nWidth">requested new width</param>
		/// <param name="nHeight">reqsuested new height</param>
		public void ResizeWithAspectRatioUsingHeight(int nWidth, int nHeight)
		{
			ResizeWithAspectRatioUsingHeight(m_ltImage, nWidth, nHeight);
		}

		/// <summary>
		/// this method resizes a monochrome image - ie : up resizing 1 bit and multiple bit
		/// </summary>
		/// <param name="nWidth">the requested width</param>
		/// <param name="nHeight">the requested height</param>
		public void ResizeTransparent(int nWidth, int nHeight)
		{
			// Same bicubic resize as Resize.
			this.Resize(nWidth, nHeight);
		}

		/// <summary>
		/// this method rotates an image and keeping or not the original size
		/// </summary>
		/// <param name="dAngle">the rotation angle</param>
		/// <param name="bKeepSize">the need to keep or not the original size</param>
		public void Rotate(double dAngle, bool bKeepSize)
		{
			// Color.Empty is passed as the background colour.
			Rotate(dAngle, bKeepSize, Color.Empty);
		}

		/// <summary>
		/// This method rotates the current image
		/// </summary>
		/// <param name="dAngle">the desired angle</param>
		/// <param name="bKeepSize">Keeping Source size ctrl in Tool box</param>   
		public void Rotate(double dAngle, bool bKeepSize, System.Drawing.Color backgroundColor)
		{
			LTI.RotateCommandFlags ltFlags = LTI.RotateCommandFlags.None;
			if (!bKeepSize)
				ltFlags = LTI.RotateCommandFlags.Resize;
			if(m_ltImage != null)
			{
				// The angle is rounded to a whole degree, then given to LEADTOOLS in hundredths of
				// a degree. Example: 12.6 becomes 13, sent as 1300. Convert.ToInt32 rounds halves
				// to even, so 12.5 becomes 12.
				LTI.RotateCommand ltCommand = new LTI.RotateCommand(Convert.ToInt32(dAngle) * 100, ltFlags, LTU.RasterColor.FromGdiPlusColor(backgroundColor));
				ltCommand.Run(m_ltImage);
			}
		}

		/// <summary>
		/// This method rotates or flips the current image
		/// </summary>
		/// <param name="flipType">the flip method</param>
		public void RotateFlip(System.Drawing.RotateFlipType flipType)
		{
			// The flip is applied to a GDI+ copy of the image, and that copy then replaces the
			// raster.
			System.Drawing.Image image = this.GetCopy().ImageProperty;   
			if(image != null)
			{
				if(m_ltImage != null)
				{
					image.RotateFlip(flipType);
					m_ltImage = new LTU.RasterImage(image);
				}
			}
		}
		#endregion

		#region effects 
		/// <summary>
		/// This method changes the contrast of the image
		/// </summary>
		/// <param name="nPercent">The factor to apply (at least -1.0) </param>
		public void ChangeContrast(int nPercent)
		{
			//if the contrast goes beyond those levels, it invert the source image for gif image for instance
			if (nPercent < -100 || nPercent > 100)
				return;

			// nPercent is scaled by 10, so the range -100 to 100 becomes -1000 to 1000. Example:
			// 25 becomes 250.
			LTI.Color.ChangeContrastCommand command = new LTI.Color.ChangeContrastCommand(nPercent*10);
			if(m_ltImage != null)
				command.Run(m_ltImage);
		}
		
		/// <summary>
		/// this method changes the brightness of an image
		/// </summary>
		/// <param name="value">the new brightness of the image</param>
		public void ChangeBrightness(int value)
		{
			// The value is passed without scaling.
			LTI.Color.ChangeIntensityCommand command = new LTI.Color.ChangeIntensityCommand(value);
			if(m_ltImage != null)
				command.Run(m_ltImage); 
		}

		/// <summary>
		/// this method changes the gamma of the image
		/// </summary>
		/// <param name="value">the new gamma of the image</param>
		public void ChangeGamma(double value)
		{
			// Scaled by 100 and truncated. Example: 2.2 becomes 220, and 0.456 becomes 45.
			int nValue = (int)(value * 100);
			LTI.Color.GammaCorrectCommand command = new LTI.Color.GammaCorrectCommand(nValue);
			if(m_ltImage != null)
				command.Run(m_ltImage); 
		}

		/// <summary>
		/// this method changes a rasterColor (LeadTools class) aspect for runing a command
		/// </summary>
		/// <param name="colorValue">the initial system.Drawed.color</param>
		/// <returns> the generated LTU.RasterColor</returns>
		public static object CreateRasterColor(System.Drawing.Color colorValue)
		{
			// Returned as object so callers do not need a LEADTOOLS reference.
			return new LTU.RasterColor(colorValue);
		}

		/// <summary>
		/// this method changes image colors according to certain parameters
		/// </summary>
		/// <param name="nLowThreshold">lower threshold</param>
		/// <param name="nHighThreshold">heightier threshold</param>
		/// <param name="inColor">new color to put for the colors below the low threshold</param>
		/// <param name="outColor">new color to put for the colors above the heightier threshold</param>
		/// <param name="nChannel">concerned channel</param>
		public void IntensityDetect(int nLowThreshold, int nHighThreshold,
			System.Drawing.Color inColor, System.Drawing.Color outColor, string nChannel)
		{
			LTI.Color.IntensityDetectCommand command = new LTI.Color.IntensityDetectCommand();
			command.LowThreshold = nLowThreshold;
			command.HighThreshold = nHighThreshold;
			command.InColor = new LTU.RasterColor(inColor);
			command.OutColor = new LTU.RasterColor(outColor);	

			// "RGB" selects all three channels. "BW", and any other string, selects the master
			// channel.
			switch(nChannel)
			{
				case "RGB": 
					command.Channel = LTI.Color.IntensityDetectCommandFlags.Red | LTI.Color.IntensityDetectCommandFlags.Green | LTI.Color.IntensityDetectCommandFlags.Blue;
					break;
				case "R":
					command.Channel = LTI.Color.IntensityDetectCommandFlags.Red;
					break;
				case "G":
					command.Channel = LTI.Color.IntensityDetectCommandFlags.Green;
					break;
				case "B":
					command.Channel = LTI.Color.IntensityDetectCommandFlags.Blue;
					break;
				case "BW":
					command.Channel = LTI.Color.IntensityDetectCommandFlags.Master;
					break;
				default:
					command.Channel = LTI.Color.IntensityDetectCommandFlags.Master;
					break;
			}			
			if(m_ltImage != null)
				command.Run(m_ltImage); 
		}

		/// <summary>
		/// this method changes the saturation of the image
		/// </summary>
		/// <param name="nPercent">the new saturation factor</param>
		public void ChangeSaturation(int nPercent)
		{
			//if the saturation goes beyond those levels, it invert the source image for gif image for instance
			if (nPercent < -100 || nPercent > 100)
				return;

			// Same scaling as contrast: 40 percent becomes 400.
			LTI.Color.ChangeSaturationCommand command = new LTI.Color.ChangeSaturationCommand(nPercent*10);
			if(m_ltImage != null)
				command.Run(m_ltImage); 
		}

		/// <summary>
		/// method that modifies RGB channels
		/// </summary>
		/// <param name="nRedMin">min for red</param>
		/// <param name="nRedMax">max for red</param>
		/// <param name="nGreenMin">min for green</param>
		/// <param name="nGreenMax">max for green</param>
		/// <param name="nBlueMin">min for blue</param>
		/// <param name="nBlueMax">max for blue</param>
		public void ChangeRGB(int nRedMin, int nRedMax, int nGreenMin, 
			int nGreenMax, int nBlueMin, int nBlueMax)
		{
			LTI.Color.ColorLevelCommandData red = new LTI.Color.ColorLevelCommandData();
			LTI.Color.ColorLevelCommandData green = new LTI.Color.ColorLevelCommandData();
			LTI.Color.ColorLevelCommandData blue = new LTI.Color.ColorLevelCommandData();

			red.MinimumInput = nRedMin;
			red.MaximumInput = nRedMax;
			// Each input range is stretched to the full 0 to 255 output. Example: with min 20 and
			// max 220, 20 maps to 0, 220 maps to 255, and 120 maps to about 128.
			red.MinimumOutput = 0; 
			red.MaximumOutput = 255; 
			green.MinimumInput = nGreenMin;
			green.MaximumInput = nGreenMax;
			green.MinimumOutput = 0; 
			green.MaximumOutput = 255; 
			blue.MinimumInput = nBlueMin;
			blue.MaximumInput = nBlueMax;
			blue.MinimumOutput = 0; 
			blue.MaximumOutput = 255; 

			LTI.Color.ColorLevelCommand command
				= new LTI.Color.ColorLevelCommand(null, red, green, blue, LTI.Color.ColorLevelCommandFlags.Red
					| LTI.Color.ColorLevelCommandFlags.Green | LTI.Color.ColorLevelCommandFlags.Blue);
			if(m_ltImage != null)
				command.Run(m_ltImage);
		}

		/// <summary>
		/// this method adds a texte on a specific position with differents width and angle
		/// </summary>
		/// <param name="sText">select the texte to be written</param>
		/// <param name="font">font of the text</param>
		/// <param name="color">visual color of the text</param>
		/// <param name="position">position of the texte</param>
		/// <param name="angle">with wich angle (!! this angle is being substracted360)</param>
		public void AddText(string sText, Font font, Color color, Point position, int angle)
		{
			AddText(m_ltImage, sText, font, color, position, angle);
		}

		/// <summary>
		/// this method adds a texte on a specific position with differents width and angle
		/// </summary>
		/// <param name="sText">select the texte to be written</param>
		/// <param name="font">font of the text</param>
		/// <param name="color">visual color of the text</param>
		/// <param name="rectangle">rectangle of the texte</param>
		/// <param name="angle">with wich angle (!! this angle is being substracted360)</param>
		public void AddText(string sText, System.Drawing.Font font, System.Drawing.Color color, Rectangle rectangle, int angle)
		{
			AddText(m_ltImage, sText, font, color, rectangle, angle);
		}

		/// <summary>
		/// this method adds a texte on a specific position with differents width and angle
		/// </summary>
		/// <param name="image">the image to write on</param>
		/// <param name="sText">select the texte to be written</param>
		/// <param name="font">font of the text</param>
		/// <param name="color">visual color of the text</param>
		/// <param name="position">position of the texte</param>
		/// <param name="angle">with wich angle (!! this angle is being substracted360)</param>
		public static void AddText(object image, string sText, Font font, Color color, Point position, int angle)
		{
			if(image as DravezaImage != null)
				((DravezaImage) image).AddText(sText, font, color, position, angle);
			else
				AddText((LTU.RasterImage) image, sText, font, color, position, angle);
		}

		/// <summary>
		/// this method removes XML CDATA characters (ex used to magnify images)
		/// </summary>
		/// <param name="sValue">xml string containing the full image data in hexademical form</param>
		/// <returns>the cleaned String</returns>
		private string RemoveCDATA(string sValue)
		{
			// Entities are decoded first so that an escaped "&lt;![CDATA[" also becomes a marker
			// and is removed. Reversing the order would leave such markers in the Base64 text.
			string result = sValue.Replace("&lt;","<");
			result = result.Replace("&gt;",">");
			result = result.Replace("<![CDATA[","");
			result = result.Replace("]]>","");
			
			return(result); 
		}

		/// <summary>
		/// this method gets the Leadtools format according to the given codecs image format
		/// </summary>
		/// <param name="eImageFormat">Format</param>
		/// <returns></returns>
		private LTU.RasterImageFormat GetLTImageFormat(EImageFormat eImageFormat)
		{
			switch(eImageFormat)
			{
				case EImageFormat.Bmp:
					return LTU.RasterImageFormat.Bmp;
				case EImageFormat.Gif:
					return LTU.RasterImageFormat.Gif;
				case EImageFormat.Jpg:
					return LTU.RasterImageFormat.Jpeg;
				case EImageFormat.Jpeg2000:
					return LTU.RasterImageFormat.Jp2;
				case EImageFormat.Png:
					return LTU.RasterImageFormat.Png;
				case EImageFormat.Tiff:
					return LTU.RasterImageFormat.Tif;
				default:
					return LTU.RasterImageFormat.Jpeg;
			}
		}

        /// <summary>
        /// this method initiates leadtool support and unlocks the needed feature
        /// </summary>
        private void InitLeadTools()
        {
            // The PNG save support is unlocked before any codec is used. This runs again for every
            // new wrapper.
            LTU.RasterSupport.Unlock(LTU.RasterSupportType.PngSave, "YOUR_LEADTOOLS_UNLOCK_KEY");
            LTU.Codecs.RasterCodecs.Startup();
            m_ltCodecs = new LTU.Codecs.RasterCodecs();
            
            // Every new instance starts with quality factor 2 until JpgQualityFactor is set.
            this.JpgQualityFactor = 2;
        }
		#endregion

		#region img extracted functions
		/// <summary>
		/// this method gets the depth of the image
		/// </summary>
		/// <returns>the number of bit per pixels</returns>
		public int GetBitsPerPixel()
		{
			if(m_ltImage != null)
				return m_ltImage.BitsPerPixel;
			return(0); 
		}

		/// <summary>
		/// this methos gets a pixels color of the image in RGB mode
		/// </summary>
		/// <param name="nRow">row in the image</param>
		/// <param name="nCol">column in the image</param>
		/// <returns>the pixel's color</returns>
		public System.Drawing.Color getPixelColorRGB(int nRow, int nCol)
		{
			if(m_ltImage != null)
			{
				// nRow and nCol are passed in that order to GetPixelColor.
				LTU.RasterColor rasterColor = m_ltImage.GetPixelColor(nRow, nCol);
				System.Drawing.Color pixelColor = System.Drawing.Color.FromArgb(rasterColor.ToArgb());
				return(pixelColor);
			}
			// Returns Transparent when no image is loaded.
			return(Color.Transparent);
		}

		/// <summary>
		/// this method changes the number of bit per pixel for the image
		/// </summary>
		/// <param name="nBitsPerPixel">the number of bit per pixel</param>
		public void ChangeColorResolution(int nBitsPerPixel)
		{
			LTI.ColorResolutionCommand command = new LTI.ColorResolutionCommand();
			// Converts in place with no dithering and no palette, so reducing colours maps
			// straight to the nearest values.
			command.Mode = LTI.ColorResolutionCommandMode.InPlace;
			command.BitsPerPixel = nBitsPerPixel;
			command.Order = LTU.RasterByteOrder.Bgr;                    
			command.DitheringMethod = LTU.RasterDitheringMethod.None;    
			command.PaletteFlags = LTI.ColorResolutionCommandPaletteFlags.None;      
			command.SetPalette(null);

			if (m_ltImage != null)
			{
				command.Run(m_ltImage);
			}
		}

		/// <summary>
		/// this method sets the alpha value for the current image
		/// </summary>
		/// <param name="nAlpha">the new alpha value</param>
		public void SetAlphaValues(int nAlpha)
		{
			LTI.SetAlphaValuesCommand ltAlphaCommand = new LTI.SetAlphaValuesCommand();
			ltAlphaCommand.Alpha = nAlpha; 
			if(m_ltImage != null)
				ltAlphaCommand.Run(m_ltImage);
		}

		/// <summary>
		/// this method sets the image to a transparent one and sets the given transparent value
		/// </summary>
		/// <param name="nTransparentFactor">the alpha transparent factor</param>
		public void CreateTransparentImage(int nTransparentFactor)
		{
			if(m_ltImage != null)
			{
				// The order matters: the depth is raised to 32 bits first so an alpha channel
				// exists, then alpha is set, then the image is filled with the transparent colour.
				ChangeColorResolution(32);
				m_ltImage.Transparent = true;
				SetAlphaValues(nTransparentFactor);
				LTU.RasterColor RColor = new LTU.RasterColor(System.Drawing.Color.Transparent);
				LTI.FillCommand command = new LTI.FillCommand(RColor);
				command.Run(m_ltImage);
			}
		}

		/// <summary>
		/// this method sets the alpha channel of the current image the given one
		/// </summary>
		/// <param name="alphaImage">alpha image (ie: 1 bit)</param>
		public void SetAlphaMaskImage(object alphaImage)
		{
			// The caller's mask is handed to the raster as is. A non-raster argument throws
			// InvalidCastException.
			if(m_ltImage != null && alphaImage != null)
				m_ltImage.SetAlphaImage((LTU.RasterImage)alphaImage);
		}

		/// <summary>
		/// this method creates an alpha image from the current image 
		/// </summary>
		/// <returns>the alpha image copied from the current image</returns>
		public DravezaImage CreateAlphaImage()
		{
			// Returns a new wrapper around a new alpha raster, or null when nothing is loaded.
			if(m_ltImage != null)
				return(new DravezaImage(m_ltImage.CreateAlphaImage()));
			return(null);
		}

		/// <summary>
		/// this method changes image to BW mode
		/// </summary>
		public void ConvertToBW()
		{
			// Grey weights of 300, 590 and 110 add up to 1000, so a pure white pixel stays at full
			// intensity.
			LTI.Color.GrayScaleExtendedCommand ltCommand = new LTI.Color.GrayScaleExtendedCommand(300,590,110);
			if(m_ltImage != null)
				ltCommand.Run(m_ltImage);
		}

		/// <summary>
		/// this method convert a color image to a sepia image
		/// </summary>
		/// <param name="satCoef">Sat Coef</param>
		/// <param name="expTeinte_R">red coeff</param>
		/// <param name="expTeinte_G">green coeff</param>
		/// <param name="expTeinte_B">blue coeff</param>
		public void ConvertToSepia(double satCoef = 0.5, double expTeinte_R = 0.6f, double expTeinte_G = 1.0, double expTeinte_B = 1.4f)
		{
			// Each channel curve is i^e / 255^(e-1), which always maps 0 to 0 and 255 to 255. With
			// the defaults, red has e = 0.6^0.5 ≈ 0.775 and maps 128 to about 150. Green has e = 1
			// and is unchanged. Blue has e = 1.4^0.5 ≈ 1.183 and maps 128 to about 113.
			double nRedSatCoeff = Math.Pow(expTeinte_R, satCoef);
			double nGreenSatCoeff = Math.Pow(expTeinte_G, satCoef);
			double nBlueSatCoeff = Math.Pow(expTeinte_B, satCoef);
			int[] colorTableRed = new int[256]; 
			int[] colorTableGreen = new int[256];
			int[] colorTableBlue = new int[256]; 
			double nRedCoef = Math.Pow(255, nRedSatCoeff-1); 
			double nGreenCoef = Math.Pow(255, nGreenSatCoeff-1); 
			double nBlueCoef = Math.Pow(255, nBlueSatCoeff-1);
			double nIdxOrgi = 0; 
			for(int i=0; i<256; i++)
			{
				nIdxOrgi = i; 
				// Adding 0.5 before the int cast rounds to the nearest value, and every table
				// entry stays within 0 to 255.
				colorTableRed[i] = (int) (Math.Pow (nIdxOrgi, nRedSatCoeff) / nRedCoef + 0.5); 
				colorTableGreen[i] = (int) (Math.Pow (nIdxOrgi, nGreenSatCoeff) / nGreenCoef + 0.5); 
				colorTableBlue[i] = (int) (Math.Pow (nIdxOrgi, nBlueSatCoeff) / nBlueCoef + 0.5); 
			}

			LTI.Color.GrayScaleExtendedCommand ltCommand = new LTI.Color.GrayScaleExtendedCommand(300,590,110);
			// The image is made grey first so that the three curves tint a neutral image. This
			// step has no null check.
			ltCommand.Run(m_ltImage);

			ApplyLut(colorTableRed, colorTableGreen, colorTableBlue);			
		}

		/// <summary>
		/// this method sharpens the image
		/// </summary>
		/// <param name="nSharpnessPercent">sharpness factor</param>
		public void SetSharpness(int nSharpnessPercent)
		{
			// Scaled by 10. Example: 30 becomes 300.
			LTI.Effects.SharpenCommand command = new LTI.Effects.SharpenCommand(nSharpnessPercent * 10);
			if(m_ltImage != null)
				command.Run(m_ltImage);
		}
		#endregion

		#region Fonctions utilities
		/// <summary>
		/// This methode combines a image with a decoration according to a mask IS NOT USED => USE FEATHERALPHABLEND METHOD
		/// </summary>
		/// <param name="dZoomFactor">zoom factor</param>
		/// <param name="sOverlayImagePath">path of the decoration</param>
		/// <param name="sMaskImagePath">path of the mask</param>
		/// <param name="customerImageRectangle">rectangle of the customer image</param>
		/// <returns>this image combined</returns>
		public DravezaImage CombineBitmapMask(double dZoomFactor, string sOverlayImagePath, string sMaskImagePath, System.Drawing.Rectangle customerImageRectangle)
		{
			if(m_ltCodecs != null && m_ltImage != null)
			{
				// Both files are loaded through this instance's codecs. A load failure throws to
				// the caller.
				LTU.RasterImage overlayimage = m_ltCodecs.Load(sOverlayImagePath); 
				LTU.RasterImage maskimage = this.m_ltCodecs.Load(sMaskImagePath); 

				return new DravezaImage(CombineBitmapMask(dZoomFactor, m_ltImage, overlayimage, maskimage, customerImageRectangle));
			}
			return null;

		}

		/// <summary>
		/// this method combines a image with the given one, mask and the decoration's rectangle for all the source picture IS NOT USED => USE FEATHERALPHABLEND METHOD
		/// </summary>
		/// <param name="dZoomFactor">zoom factor</param>
		/// <param name="overlayImageStream">stream of the decoration</param>
		/// <param name="maskImageStream">stream of the mask</param>
		/// <param name="customerImageRectangle">rectangle of the customer image</param>
		/// <returns>this image combined</returns>
		public DravezaImage CombineBitmapMask(double dZoomFactor, System.IO.Stream overlayImageStream, System.IO.Stream maskImageStream, System.Drawing.Rectangle customerImageRectangle)
		{
			if(m_ltCodecs != null && m_ltImage != null)
			{
				LTU.RasterImage overlayimage = m_ltCodecs.Load(overlayImageStream); 
				LTU.RasterImage maskimage = this.m_ltCodecs.Load(maskImageStream); 
				return new DravezaImage(CombineBitmapMask(dZoomFactor, 
					m_ltImage, 
					overlayimage, 
					maskimage,
					customerImageRectangle));
			}
			return null;
		}

		/// <summary>
		/// this method combines a image with the given one, mask and the decoration's rectangle for all the source picture IS NOTUSED => USE FEATHERALPHABLEND METHOD
		/// </summary>
		/// <param name="ltDecorationImage">decoration image</param>
		/// <param name="ltMaskImage">mask overlayimage</param>
		/// <param name="dZoomFactor">zoom factor</param>
		/// <param name="ltOriginalImage">camera picture</param>
		/// <param name="customerImageRectangle">the customer image rectangle</param>
		/// <returns>this image combined</returns>
		public static object CombineBitmapMask(double dZoomFactor, object ltOriginalImage, object ltDecorationImage, object ltMaskImage, System.Drawing.Rectangle customerImageRectangle)
		{
			try
			{
				LTU.RasterImage decorationImage = (LTU.RasterImage)ltDecorationImage;
				LTU.RasterImage maskImage = (LTU.RasterImage)ltMaskImage;
				// The original is cloned, so the caller's image is never resized or changed here.
				LTU.RasterImage originalImage = ((LTU.RasterImage)ltOriginalImage).Clone();

				// The mask is converted into a new image with the original's depth, so that all
				// three images can be combined.
				LTI.ColorResolutionCommand colorCommand = new LTI.ColorResolutionCommand(LTI.ColorResolutionCommandMode.CreateDestinationImage, originalImage.BitsPerPixel, LTU.RasterByteOrder.Bgr, LTU.RasterDitheringMethod.None, LTI.ColorResolutionCommandPaletteFlags.None, null);
				colorCommand.Run(maskImage);
				LTU.RasterImage maskImageCopy = colorCommand.DestinationImage.Clone();
				LTU.RasterImage destinationImage = colorCommand.DestinationImage;

				// The clone is fitted to the decoration scaled by the zoom. Example: a 1000x800
				// decoration at zoom 0.5 gives a 500x400 target.
				ResizeWithAspectRatio(originalImage, Convert.ToInt32(Convert.ToDouble(decorationImage.Width) * dZoomFactor), Convert.ToInt32(Convert.ToDouble(decorationImage.Height) * dZoomFactor));

				LTI.CombineFastCommand cfCommand = new LTI.CombineFastCommand(); 

				// Step 1: the picture is multiplied into a copy of the mask inside
				// customerImageRectangle.
				cfCommand.Flags = LTI.CombineFastCommandFlags.OperationMultiply; 
				cfCommand.SourcePoint = new Point(0,0);
				cfCommand.DestinationImage = maskImageCopy;
				cfCommand.DestinationRectangle =customerImageRectangle;
				cfCommand.Run(originalImage);

				// Step 2: the decoration is subtracted from the converted mask over the whole mask
				// area.
				cfCommand.Flags = LTI.CombineFastCommandFlags.OperationSubtractDestination; 
				cfCommand.SourcePoint = new Point(0,0);
				cfCommand.DestinationImage = destinationImage;
				cfCommand.DestinationRectangle = new System.Drawing.Rectangle(new Point(0, 0), new Size(maskImage.Width, maskImage.Height));
				cfCommand.Run(decorationImage);
				
				// Step 3: the masked picture from step 1 is added onto the result of step 2.
				cfCommand.Flags = LTI.CombineFastCommandFlags.OperationAdd; 
				cfCommand.SourcePoint = new Point(0,0);
				cfCommand.DestinationImage = destinationImage;
				cfCommand.DestinationRectangle = new System.Drawing.Rectangle(new Point(0, 0), new Size(maskImage.Width, maskImage.Height));
				cfCommand.Run(maskImageCopy);

				// The temporary clones are released. The returned image belongs to the caller.
				originalImage.Dispose(); 
				maskImageCopy.Dispose();

				return destinationImage; 
			}
			catch
			{
				// Any failure, including a wrong argument type, returns null.
				return null;
			}
		}
		
		/// <summary>
		/// This method fills the region selected with the magic wand with the given color
		/// </summary>
		/// <param name="origignPoint">point on the image</param>
		/// <param name="lowLevelColor">lower color of the range</param>
		/// <param name="highLevelColor">higher color of the range</param>
		/// <param name="bInvertSelection">to invert the selection</param>
		/// <param name="fillColor">the filling color</param>
		public void MagicWandFill(System.Drawing.Point origignPoint, System.Drawing.Color lowLevelColor, System.Drawing.Color highLevelColor, bool bInvertSelection, System.Drawing.Color fillColor)
		{
			try
			{
				LTU.RasterRegionCombineMode nCombine;
			
				// SetNot selects everything outside the wand area.
				if(bInvertSelection)
					nCombine = LTU.RasterRegionCombineMode.SetNot;
				else
					nCombine = LTU.RasterRegionCombineMode.Set;

				// The alpha of both range colours is dropped, so only RGB bounds the selection.
				// Any failure in this method is swallowed.
				m_ltImage.AddMagicWandToRegion(origignPoint.X, origignPoint.Y, new LTU.RasterColor(lowLevelColor.R, lowLevelColor.G, lowLevelColor.B),
					new LTU.RasterColor(highLevelColor.R, highLevelColor.G, highLevelColor.B), nCombine);
			
				LTU.RasterColor RColorOn = new LTU.RasterColor(fillColor);
				LTI.FillCommand command = new LTI.FillCommand(RColorOn);
				// The fill runs with the region left on the image, and the region is not cleared
				// afterwards.
				command.Run(m_ltImage);
			}
			catch{}

		}

		/// <summary>
		/// This method gets the mask of the region selected with the magic wand
		/// </summary>
		/// <param name="origignPoint">point on the image</param>
		/// <param name="lowLevelColor">lower color of the range</param>
		/// <param name="highLevelColor">higher color of the range</param>
		/// <param name="bInvertSelection">to invert the selection</param>
		public object GetMagicWandMaskRegion(System.Drawing.Point origignPoint, System.Drawing.Color lowLevelColor, System.Drawing.Color highLevelColor, bool bInvertSelection)
		{
			try
			{
				LTU.RasterRegionCombineMode nCombine;
				
				if(bInvertSelection)
					nCombine = LTU.RasterRegionCombineMode.SetNot;
				else
					nCombine = LTU.RasterRegionCombineMode.Set;

				LTU.RasterViewPerspective perspective = LTU.RasterViewPerspective.TopLeft;
				// The point is converted from top-left view coordinates to image coordinates
				// before the wand is applied.
				origignPoint = m_ltImage.PointToImage(perspective, origignPoint); 

				m_ltImage.AddMagicWandToRegion(origignPoint.X, origignPoint.Y, new LTU.RasterColor(lowLevelColor.R, lowLevelColor.G, lowLevelColor.B),
					new LTU.RasterColor(highLevelColor.R, highLevelColor.G, highLevelColor.B), nCombine);
			
				LTU.RasterImage ltMask = m_ltImage.CreateMaskFromRegion();
				// The region is cleared after the mask is taken, so later commands affect the
				// whole image again.
				m_ltImage.MakeRegionEmpty();
				return (object) ltMask;

			}
			catch
			{
			}

			// Failures of any kind return null.
			return null; 
		}

		/// <summary>
		/// This method replaces the background of the image by another image
		/// </summary>
		/// <param name="origignPoint">point on the image</param>
		/// <param name="lowLevelColor">lower color of the range</param>
		/// <param name="highLevelColor">higher color of the range</param>
		/// <param name="bInvertSelection">to invert the selection</param>
		/// <param name="backgroundImage">the new background</param>
		public void MagicWandReplaceBackground(System.Drawing.Point origignPoint, System.Drawing.Color lowLevelColor, System.Drawing.Color highLevelColor, bool bInvertSelection, DravezaImage backgroundImage)
		{
			try
			{
				LTU.RasterRegionCombineMode nCombine;
				
				if(bInvertSelection)
					nCombine = LTU.RasterRegionCombineMode.SetNot;
				else
					nCombine = LTU.RasterRegionCombineMode.Set;

				m_ltImage.AddMagicWandToRegion(origignPoint.X, origignPoint.Y, new LTU.RasterColor(lowLevelColor.R, lowLevelColor.G, lowLevelColor.B),
					new LTU.RasterColor(highLevelColor.R, highLevelColor.G, highLevelColor.B), nCombine);

				// The background is copied through a GDI+ image, so its raster is left untouched.
				LTU.RasterImage backImage = new LTU.RasterImage(backgroundImage.ImageProperty);
				
				LTI.CombineFastCommand cfCommand = new LTI.CombineFastCommand(); 
				cfCommand.DestinationImage = m_ltImage; 
				// The full image area is the target. The region made by the wand is left on the
				// image.
				cfCommand.DestinationRectangle = new System.Drawing.Rectangle(0, 0, m_ltImage.ImageWidth, m_ltImage.ImageHeight);
				cfCommand.SourcePoint = Point.Empty ; 
				cfCommand.Flags = LTI.CombineFastCommandFlags.OperationOr | LTI.CombineFastCommandFlags.Destination0; 
				cfCommand.Run(backImage);
			}
			catch{}
			
		}

		/// <summary>
		/// this method creates a region from the rgb range selected and place the given image in it
		/// </summary>
		/// <param name="lowLevelColor"></param>
		/// <param name="highLevelColor"></param>
		/// <param name="backgroundImage"></param>
		public void ChromaKey(System.Drawing.Color lowLevelColor, System.Drawing.Color highLevelColor, DravezaImage backgroundImage)
		{
			if(m_ltImage != null && backgroundImage != null)
			{
				// The selected region is left on the image after the combine.
				m_ltImage.AddColorRgbRangeToRegion(new LTU.RasterColor(lowLevelColor.R, lowLevelColor.G, lowLevelColor.B),
					new LTU.RasterColor(highLevelColor.R, highLevelColor.G, highLevelColor.B), LTU.RasterRegionCombineMode.Set);

				LTU.RasterImage backImage = new LTU.RasterImage(backgroundImage.ImageProperty);
				
				LTI.CombineFastCommand cfCommand = new LTI.CombineFastCommand(); 
				cfCommand.DestinationImage = m_ltImage; 
				cfCommand.DestinationRectangle = new System.Drawing.Rectangle(0, 0, m_ltImage.ImageWidth, m_ltImage.ImageHeight);
				cfCommand.SourcePoint = Point.Empty ; 
				cfCommand.Flags = LTI.CombineFastCommandFlags.OperationOr | LTI.CombineFastCommandFlags.Destination0; 
				cfCommand.Run(backImage);
			}
		}

		/// <summary>
		/// this method creates a region from the hsv range selected
		/// </summary>
		public void ChromaKeyHSV(int MinH, int MinS, int MinV, int MaxH, int MaxS, int MaxV, bool bSet)
		{
			if(m_ltImage != null)
			{	
				if(bSet) 
				{
					// bSet chooses between selecting the HSV range (Set) and selecting everything
					// outside it (SetNot).
					m_ltImage.AddColorHsvRangeToRegion(new LTU.RasterHsvColor(MinH, MinS, MinV),
						new LTU.RasterHsvColor(MaxH, MaxS, MaxV), LTU.RasterRegionCombineMode.Set);
				}
				else
				{
					m_ltImage.AddColorHsvRangeToRegion(new LTU.RasterHsvColor(MinH, MinS, MinV),
						new LTU.RasterHsvColor(MaxH, MaxS, MaxV), LTU.RasterRegionCombineMode.SetNot);
				}
			}		
		}
		
		/// <summary>
		/// this method replaces colors in the image with another color (selection of colors by rgb range) 
		/// </summary>
		/// <param name="oldColorLow"></param>
		/// <param name="oldColorHigh"></param>
		/// <param name="newColor"></param>
		public void ReplaceRangeColor(System.Drawing.Color oldColorLow, System.Drawing.Color oldColorHigh, System.Drawing.Color newColor)
		{
			if(m_ltImage != null)
			{
				// Any earlier region is cleared, so only this colour range gets filled.
				m_ltImage.MakeRegionEmpty(); 
				LTU.RasterColor LTLow = new LTU.RasterColor(oldColorLow);
				LTU.RasterColor LTHigh = new LTU.RasterColor(oldColorHigh);
				
				m_ltImage.AddColorRgbRangeToRegion(LTLow, LTHigh, LTU.RasterRegionCombineMode.Set);
				

				LTU.RasterColor LTNew = new LTU.RasterColor(newColor);
				LTI.FillCommand command = new LTI.FillCommand();
				command.Color = LTNew;
				command.Run(m_ltImage);
				// Clearing the region again lets later commands act on the whole image.
				m_ltImage.MakeRegionEmpty();
			}
		}

		/// <summary>
		/// this method fills an image with a color defined by the given value 
		/// </summary>
		/// <param name="fillColor">color of the image</param>
		public void FillColor(System.Drawing.Color fillColor)
		{
			LTI.FillCommand command = new LTI.FillCommand();
			if(m_ltImage != null)
			{
				command.Color = new LTU.RasterColor(fillColor);
				command.Run(m_ltImage);
			}
		}

		/// <summary>
		/// this method empties the region used in areas replacement
		/// </summary>
		public void MakeRegionEmpty()
		{
			if(m_ltImage != null)
			{
				m_ltImage.MakeRegionEmpty();
			}
		}

		/// <summary>
		/// this method creates a mask for the given region in the current image
		/// </summary>
		/// <returns>the mask image </returns>
		public object CreateMaskFromRegion()
		{
			if(m_ltImage != null)
				return m_ltImage.CreateMaskFromRegion();
			return null;
		}

		/// <summary>
		/// this method creates a region with in place with the given color range
		/// </summary>
		/// <param name="oldColorLow">low level color</param>
		/// <param name="oldColorHigh">heigh level color</param>
		/// <param name="bSet">to set the in place processing</param>
		public void AddColorRgbRangeToRegion(System.Drawing.Color oldColorLow, System.Drawing.Color oldColorHigh, bool bSet)
		{
			if(m_ltImage != null)
			{
				LTU.RasterColor LTLow = new LTU.RasterColor(oldColorLow);
				LTU.RasterColor LTHigh = new LTU.RasterColor(oldColorHigh);
				
				// When bSet is false, the region becomes everything outside the range.
				if(bSet) 
				{
					m_ltImage.AddColorRgbRangeToRegion(LTLow, LTHigh, LTU.RasterRegionCombineMode.Set);
				}
				else
				{
					m_ltImage.AddColorRgbRangeToRegion(LTLow, LTHigh, LTU.RasterRegionCombineMode.SetNot);
				}
			}
		}

		/// <summary>
		/// this method substracts the current image from the given one 
		/// </summary>
		/// <param name="backgroundImage">background image</param>
		/// <returns>the substracted image</returns>
		public DravezaImage SubstractBackground(DravezaImage backgroundImage)
		{
			if(m_ltImage != null && backgroundImage != null)
			{
				// Both images are cloned, so neither input changes.
				LTU.RasterImage cloneImage = (LTU.RasterImage)m_ltImage.Clone();
				LTU.RasterImage cloneBackgroundImage = (LTU.RasterImage)backgroundImage.LeadToolsImage.Clone();
				
				// The background clone is resized to this image's size so that the two line up
				// pixel for pixel.
				Resize(cloneBackgroundImage, Convert.ToInt32(Convert.ToDouble(cloneImage.Width)),  Convert.ToInt32(Convert.ToDouble(cloneImage.Height)));

				LTI.CombineFastCommand cfCommand = new LTI.CombineFastCommand(); 
				cfCommand.Flags = LTI.CombineFastCommandFlags.OperationSubtractSource;
				cfCommand.SourcePoint = new System.Drawing.Point(0, 0);
				cfCommand.DestinationImage = cloneBackgroundImage;
				cfCommand.DestinationRectangle = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), new Size(cloneImage.Width, cloneImage.Height));
				cfCommand.Run(cloneImage);

				// The result is held in the background clone.
				return new DravezaImage((object)cloneBackgroundImage); 
			}
			return null;
		}


		/// <summary>
		/// this method shears the picture with the given numbers of digress
		/// </summary>
		/// <param name="nAngle">the shearing factor</param>
		/// <param name="fillColor">the filling color for the hollowed parts</param>
		/// <param name="bHorizontal">the shearing way</param>
		public void Shear(int nAngle, System.Drawing.Color fillColor, bool bHorizontal)
		{
			LTI.ShearCommand command = new LTI.ShearCommand();
			// Given to LEADTOOLS in hundredths of a degree. Example: 30 becomes 3000.
			command.Angle = nAngle * 100;
			command.FillColor = new LTU.RasterColor(fillColor);
			command.Horizontal = bHorizontal;
			if(m_ltImage != null)
				command.Run(m_ltImage);
		}

		/// <summary>
		/// this method combine the given colored gray levels into the current image
		/// </summary>
		/// <param name="redFactor">red factor</param>
		/// <param name="greenFactor">green factor</param>
		/// <param name="blueFactor">blue factor</param>
		/// <param name="redGrayFactor">red factor</param>
		/// <param name="greenGrayFactor">green gray factor</param>
		/// <param name="blueGrayFactor">blue gray factor</param>
		public void ConvertToColoredGray(int redFactor, int greenFactor, int blueFactor, 
			int redGrayFactor, int greenGrayFactor, int blueGrayFactor)
		{
			LTI.Color.ConvertToColoredGrayCommand command = new LTI.Color.ConvertToColoredGrayCommand();
			command.RedFactor = redFactor;
			command.GreenFactor = greenFactor;
			command.BlueFactor = blueFactor;
			command.RedGrayFactor = redGrayFactor;
			command.GreenGrayFactor = greenGrayFactor;
			command.BlueGrayFactor = blueGrayFactor;
			if(m_ltImage != null)
				command.Run(m_ltImage);
		}

		/// <summary>
		/// aplies a lookup table to all the image bytes
		/// </summary>
		/// <param name="LookupTableRed">red lookup table</param>
		/// <param name="LookupTableGreen">green lookup table</param>
		/// <param name="LookupTableBlue">blue lookup table</param>
		public void ApplyLut(int[] LookupTableRed, int[] LookupTableGreen, int[] LookupTableBlue)
		{
			if(m_ltImage != null)
			{
				// One command runs three times, one pass per channel. Each table is indexed by the
				// channel value, so it is expected to hold 256 entries, as ConvertToSepia builds
				// them.
				LTI.Color.RemapIntensityCommand command = new LTI.Color.RemapIntensityCommand();
  
				command.Flags = LTI.Color.RemapIntensityCommandFlags.Red;
				command.LookupTable = LookupTableRed;
				command.Run(m_ltImage);

				command.Flags = LTI.Color.RemapIntensityCommandFlags.Green;
				command.LookupTable = LookupTableGreen;
				command.Run(m_ltImage);

				command.Flags = LTI.Color.RemapIntensityCommandFlags.Blue;
				command.LookupTable = LookupTableBlue;
				command.Run(m_ltImage);
			}

		}


		/// <summary>
		/// this method aplies the given lovel nof noise to the image
		/// </summary>
		/// <param name="range">the noise level</param>
		public void AddNoise(int range)
		{
			LTI.Effects.AddNoiseCommand command = new LTI.Effects.AddNoiseCommand();
			// The range is passed to the command unchanged.
			command.Range = range;	// proportion of bruit par couleur
			command.Channel = LTI.RasterColorChannel.Master;	// couleur modifiée
			if(m_ltImage != null)
				command.Run(m_ltImage);
		}
		#endregion
		#region custom functions
		/// <summary>
		/// this method gets from a file this thumbnail
		/// </summary>
		/// <param name="sImagePath">the file path</param>
		/// <returns>the thumbnail</returns>
		public static DravezaImage ReadThumbnail(string sImagePath, int defaultWidth = 170, int defaultHeight = 170)
		{
			// A static method has no instance, so it repeats InitLeadTools' unlock and startup
			// itself.
			LTU.RasterSupport.Unlock(LTU.RasterSupportType.PngSave, "YOUR_LEADTOOLS_UNLOCK_KEY");
			LTU.Codecs.RasterCodecs.Startup();
			LTU.Codecs.RasterCodecs codecs = new LTU.Codecs.RasterCodecs();
			DravezaImage image;
			LTU.Codecs.CodecsThumbnailOptions info = LTU.Codecs.CodecsThumbnailOptions.Default;

			try
			{
				// Tries the thumbnail stored in the file first.
				LTU.RasterImage ltImage = codecs.ReadThumbnail(sImagePath, info, 0);
				image = new DravezaImage(ltImage.ConvertToGdiPlusImage());
			}
			catch
			{
				// no thumbnail found in the file: build one from the picture itself
				try
				{
					LTU.Codecs.CodecsImageInfo ltInfo = codecs.GetInformation(sImagePath, false, 0);
					int nWidth = ltInfo.Width;
					int nHeight = ltInfo.Height;

                    Rectangle thumbnailRectangle = new Rectangle(0, 0, defaultWidth, defaultHeight);
					// The fallback fits the picture inside defaultWidth x defaultHeight, keeping
					// its shape. Example: a 4000x3000 file in 170x170 gives about 170x128.
					thumbnailRectangle = LTU.WinForms.RasterImageList.GetFixedAspectRatioImageRectangle(nWidth, nHeight, thumbnailRectangle);
					image = new DravezaImage();
					image.Load(sImagePath);
					image.Resize(thumbnailRectangle.Width, thumbnailRectangle.Height);
					// A failed load leaves the size at 0, which is turned into null here.
					if (image.Width == 0 || image.Height == 0)
						image = null;
				}
				catch
				{
					image = null;
				}
			}
			// Null when neither the stored thumbnail nor the fallback gave an image.
			return image;
		}

		/// <summary>
		/// this method gets the size fitting in the given length with the image's aspect ratio
		/// </summary>
		/// <param name="imagePath">the file path</param>
		/// <param name="maxLength">the maximal length</param>
		/// <param name="resultWidth">the resulting width</param>
		/// <param name="resultHeight">the resulting height</param>
		public static void GetFixedAspectRatio(string imagePath, int maxLength, out int resultWidth, out int resultHeight)
		{
			LTU.RasterSupport.Unlock(LTU.RasterSupportType.PngSave, "YOUR_LEADTOOLS_UNLOCK_KEY");
			LTU.Codecs.RasterCodecs.Startup();
			LTU.Codecs.RasterCodecs codecs = new LTU.Codecs.RasterCodecs();

			int nWidth;
			int nHeight;
			// If reading the size fails, 0x0 is passed on to the fit below.
			GetImageSize(imagePath, out nWidth, out nHeight);

			Rectangle thumbnailRectangle = new Rectangle(0, 0, maxLength, maxLength);
			// Fits the picture inside a maxLength square. Example: 3000x2000 with a maxLength of
			// 300 gives about 300x200.
			thumbnailRectangle = LTU.WinForms.RasterImageList.GetFixedAspectRatioImageRectangle(nWidth, nHeight, thumbnailRectangle);
			resultWidth = thumbnailRectangle.Width;
			resultHeight = thumbnailRectangle.Height;
		}

		/// <summary>
		/// Gets the size of the main image
		/// </summary>
		/// <param name="imagePath"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns>True if successful</returns>
		public static bool GetImageSize(string imagePath, out int width, out int height)
		{
			LTU.RasterSupport.Unlock(LTU.RasterSupportType.PngSave, "YOUR_LEADTOOLS_UNLOCK_KEY");
			LTU.Codecs.RasterCodecs.Startup();
			LTU.Codecs.RasterCodecs codecs = new LTU.Codecs.RasterCodecs();

			try
			{
				LTU.Codecs.CodecsImageInfo ltInfo = codecs.GetInformation(imagePath, false, 0);
				// For rotated images width and height are swapped, so the size matches how the
				// picture is shown.
				if (ltInfo.IsRotated)
				{
					width = ltInfo.Height;
					height = ltInfo.Width;
				}
				else
				{
					width = ltInfo.Width;
					height = ltInfo.Height;
				}
				return true;
			}
			catch
			{
				// Failure gives 0x0 and false.
				width = 0;
				height = 0;
				return false;
			}
		}

		/// <summary>
		/// this method resize an image with the aspectRatio setting on
		/// </summary>
		/// <param name="image">image to resize</param>
		/// <param name="nWidth">width in argument</param>
		/// <param name="nHeight">height in argument</param>
		private static void ResizeWithAspectRatio(LTU.RasterImage image, int nWidth, int nHeight)
		{
			System.Drawing.Rectangle thumbnailRectangle = new System.Drawing.Rectangle(0, 0, nWidth, nHeight);
			int nRealWidth, nRealHeight;
			double dRatioRs;
			// The larger requested side is kept and the other follows the image's aspect ratio.
			// Example: a 400x300 image requested at 200x200 uses the height branch and becomes
			// 267x200. The same image requested at 300x100 becomes 300x225.
			if ( nWidth > nHeight )
			{
				dRatioRs = Convert.ToDouble(image.Height) / Convert.ToDouble(image.Width);
				nRealWidth = nWidth;
				nRealHeight = Convert.ToInt32(Convert.ToDouble(nRealWidth) * dRatioRs);
			}
			else
			{
				dRatioRs = Convert.ToDouble(image.Width) / Convert.ToDouble(image.Height);
				nRealHeight = nHeight;
				nRealWidth = Convert.ToInt32(Convert.ToDouble(nRealHeight) * dRatioRs);
			}
			Resize(image, nRealWidth, nRealHeight);
		}

		/// <summary>
		/// this method resize an image with the aspectRatio setting on
		/// </summary>
		/// <param name="image">image to resize</param>
		/// <param name="nWidth">width in argument</param>
		/// <param name="nHeight">height in argument</param>
		private static void ResizeWithAspectRatioUsingWidth(LTU.RasterImage image, int nWidth, int nHeight)
		{
			System.Drawing.Rectangle thumbnailRectangle = new System.Drawing.Rectangle(0, 0, nWidth, nHeight);
			int nRealWidth, nRealHeight;
			double dRatioRs;
			dRatioRs = Convert.ToDouble(image.Height) / Convert.ToDouble(image.Width);
			nRealWidth = nWidth;
			// The width is kept. Example: a 400x300 image at a width of 200 becomes 200x150.
			// nHeight is not read.
			nRealHeight = Convert.ToInt32(Convert.ToDouble(nRealWidth) * dRatioRs);
			Resize(image, nRealWidth, nRealHeight);
		}

		/// <summary>
		/// this method resize an image with the aspectRatio setting on
		/// </summary>
		/// <param name="image">image to resize</param>
		/// <param name="nWidth">width in argument</param>
		/// <param name="nHeight">height in argument</param>
		private static void ResizeWithAspectRatioUsingHeight(LTU.RasterImage image, int nWidth, int nHeight)
		{
			System.Drawing.Rectangle thumbnailRectangle = new System.Drawing.Rectangle(0, 0, nWidth, nHeight);
			int nRealWidth, nRealHeight;
			double dRatioRs;
			dRatioRs = Convert.ToDouble(image.Width) / Convert.ToDouble(image.Height);
			nRealHeight = nHeight;
			// The height is kept. Example: a 400x300 image at a height of 150 becomes 200x150.
			// nWidth is not read.
			nRealWidth = Convert.ToInt32(Convert.ToDouble(nRealHeight) * dRatioRs);
			Resize(image, nRealWidth, nRealHeight);
		}

		/// <summary>
		/// this method resize a LTU image
		/// </summary>
		/// <param name="image">the image to resize</param>
		/// <param name="nWidth">the width in argument</param>
		/// <param name="nHeight">the height in argument</param>
		private static void Resize(LTU.RasterImage image, int nWidth, int nHeight)
		{
			if(image != null)
			{
				LTI.SizeCommand command =
					new LTI.SizeCommand()
					{
						Width = nWidth, 
						Height = nHeight,
						Flags = LTU.RasterSizeFlags.Bicubic
					};
				// Bicubic resize of the given raster in place. Nothing happens when the raster is
				// null.
				command.Run(image);
			}
		}
		#endregion			

		#region tracer

		/// <summary>
		/// this method adds a texte on a specific position with differents width and angle
		/// </summary>
		/// <param name="image">the image to write on</param>
		/// <param name="sText">select the texte to be written</param>
		/// <param name="font">font of the text</param>
		/// <param name="color">visual color of the text</param>
		/// <param name="position">position of the texte</param>
		/// <param name="angle">with wich angle (!! this angle is being substracted360)</param>
		private static void AddText(LTU.RasterImage image, string sText, System.Drawing.Font font, System.Drawing.Color color, Point position, int angle)
		{
			// Brings the angle into 0 to 360. Example: 725 becomes 5 and -90 becomes 270. Exactly
			// 360 is kept as 360.
			if (angle > 360)
			{
				while (angle > 360)
				{
					angle -= 360;
				}
			}
			else if (angle < 0)
			{
				while (angle < 0)
				{
					angle += 360;
				}
			}

			if(image != null)
			{
				System.Drawing.Graphics myGraphics = 
					image.CreateGdiPlusGraphics().Graphics;

				//angle
				System.Drawing.Drawing2D.Matrix matrixAngle = 
					new System.Drawing.Drawing2D.Matrix();

				// The rotation is about the image origin, not the text, so the text position moves
				// with the angle.
				matrixAngle.Rotate(angle,
					System.Drawing.Drawing2D.MatrixOrder.Append);

				// The transform applies to everything drawn through this graphics, which here is
				// only the string.
				myGraphics.Transform = matrixAngle;

				//write
				myGraphics.DrawString(
					sText, 
					font, 
					new System.Drawing.SolidBrush(color), 
					position);
			}
		}

		/// <summary>
		/// this method adds a texte on a specific position with differents width and angle
		/// </summary>
		/// <param name="image">the image to write on</param>
		/// <param name="sText">select the texte to be written</param>
		/// <param name="font">font of the text</param>
		/// <param name="color">visual color of the text</param>
		/// <param name="rectangle">rectangle of the texte</param>
		/// <param name="angle">with wich angle (!! this angle is being substracted360)</param>
		private static void AddText(LTU.RasterImage image, string sText, System.Drawing.Font font, System.Drawing.Color color, Rectangle rectangle, int angle)
		{

			// Same angle normalisation as the point overload.
			if (angle > 360)
			{
				while (angle > 360)
				{
					angle -= 360;
				}
			}
			else if (angle < 0)
			{
				while (angle < 0)
				{
					angle += 360;
				}
			}

			if(image != null)
			{
				System.Drawing.Graphics myGraphics = 
					image.CreateGdiPlusGraphics().Graphics;

				//angle
				System.Drawing.Drawing2D.Matrix matrixAngle = 
					new System.Drawing.Drawing2D.Matrix();

				matrixAngle.Rotate(angle,
					System.Drawing.Drawing2D.MatrixOrder.Append);

				myGraphics.Transform = matrixAngle;

				System.Drawing.StringFormat drawFormat = 
					new System.Drawing.StringFormat();
				drawFormat.Alignment = System.Drawing.StringAlignment.Near;
				// Text starts at the left of the rectangle and is centred vertically in it.
				drawFormat.LineAlignment = System.Drawing.StringAlignment.Center;
				//draw text
				myGraphics.DrawString(
					sText, 
					font, 
					new System.Drawing.SolidBrush(color), 
					rectangle,
					drawFormat);
			}
		}
		#endregion
		
		/// <summary>
		/// this method prints the current image on the given page
		/// </summary>
		/// <param name="e">the print event arg</param>
		public void PrepareImageForPrinting(System.Drawing.Printing.PrintPageEventArgs e)
		{
			LTU.WinForms.RasterImagePrinter print = new LTU.WinForms.RasterImagePrinter();
			// SizeMode None with UseDpi prints the image at the size its DPI gives, centred on the
			// page. Example: 960 pixels at 96 DPI prints 10 inches wide.
			print.SizeMode = LTU.RasterPaintSizeMode.None;
			print.HorizontalAlignMode = LTU.RasterPaintAlignMode.Center;
			print.VerticalAlignMode = LTU.RasterPaintAlignMode.Center;
			print.UseDpi = true;
			print.ImageRectangle = System.Drawing.Rectangle.Empty;
			print.PageRectangle = System.Drawing.RectangleF.Empty;		
			LTU.RasterPaintProperties prop = LTU.RasterPaintProperties.Default;
			
			prop.PaintEngine = LTU.RasterPaintEngine.Gdi;
			// Transparency is added to the default paint flags, so transparent pixels are not
			// printed as solid colour.
			prop.PaintDisplayMode |= LTU.RasterPaintDisplayModeFlags.UseTransparency;
			print.PaintProperties = prop;
			print.Print(m_ltImage, m_ltImage.Page, e);
		}

		/// <summary>
		/// this method clean the memory
		/// </summary>
		public void Dispose()
		{
			if (m_ltImage != null)
				m_ltImage.Dispose();
			// Also disposes this instance's codecs object.
			if (m_ltCodecs != null)
				m_ltCodecs.Dispose();
		}

		/// <summary>
		/// this method clones the current kisimage
		/// </summary>
		/// <returns>the clned image convertes to an object</returns>
		public object Clone()
		{
			if (m_ltImage != null)
			{
				// Deep-copies the raster into a new wrapper with its own codecs object. Returns
				// null when nothing is loaded.
				return new DravezaImage(m_ltImage.Clone());
			}
			return null;
		}
	}
}
