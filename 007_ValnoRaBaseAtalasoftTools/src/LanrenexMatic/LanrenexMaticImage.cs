/*
 * Base for the native image effects, plus the P/Invoke declarations they call.
 * PerformActualCommand copies a 24- or 32-bit image row by row into one packed byte array that
 * keeps the image's bytes per pixel. It runs a subclass hook on that array while holding a static
 * lock, then copies three bytes per pixel back into the same image. By default the in-place hook
 * runs; a subclass that overrides RequiresOutOfPlaceProcessing to return true gets the
 * out-of-place hook instead. Whichever hook is not overridden throws NotSupportedException.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Atalasoft.Imaging;
using Atalasoft.Imaging.Codec;
using Atalasoft.Imaging.ImageProcessing;
using ValnoRa.Base.AtalasoftTools;

namespace ValnoRa.Base.AtalasoftTools.LanrenexMatic
{
	public abstract class LanrenexMaticCommand : ImageCommand
	{
		/// <summary>
		/// Static, so one lock is shared by every instance of every subclass, and the hooks' native
		/// calls from different threads run one at a time.
		/// </summary>
		private static readonly object lanrenexMaticSyncObject = new object();
		private static PixelFormat[] _supportedPixelFormats =
			new PixelFormat[] { 
				PixelFormat.Pixel24bppBgr,
				PixelFormat.Pixel8bppGrayscale,
				PixelFormat.Pixel32bppBgr,
				PixelFormat.Pixel8bppIndexed,
				PixelFormat.Pixel32bppBgra,
				PixelFormat.Pixel32bppCmyk,
				PixelFormat.Pixel16bppGrayscale,
				PixelFormat.Pixel16bppBgr555,
				PixelFormat.Pixel48bppBgr,
				PixelFormat.Pixel64bppBgra
			};

		public override bool CanApplyToAnyPixelFormat
		{
			get { return false; }
		}

		public override bool InPlaceProcessing
		{
			get { return true; }
		}

		/// <summary>
		/// When true, PerformActualCommand gives the hook a separate output array and copies back
		/// from that array instead of the input.
		/// </summary>
		public virtual bool RequiresOutOfPlaceProcessing
		{
			get { return false; }
		}

		public override PixelFormat[] SupportedPixelFormats
		{
			get
			{
				return _supportedPixelFormats;
			}
		}

		protected override AtalaImage ConstructFinalImage(AtalaImage image)
		{
			return null;
		}

		protected override AtalaImage PerformActualCommand(AtalaImage source, AtalaImage dest, Rectangle imageArea, ref ImageResults results)
		{
			using (Atalasoft.Imaging.Memory.PixelAccessor pixelAccess = source.PixelMemory.AcquirePixelAccessor())
			{
				int sizeInBytes = source.ColorDepth / 8;

				//ATTENZIONE: AL MOMENTO LA LIBRERIA DI OBLOMATIC SUPPORTA SOLO LE IMMAGINI A 24 BIT (3 CANALI)
				if (sizeInBytes < 3 || sizeInBytes > 4)
				{
					// One- and two-byte formats, and the 16-bit-per-channel 48bpp and 64bpp ones, are
					// returned unchanged, because the copy loops below read three 8-bit channels per
					// pixel.
					return source;
				}
				
				// The array has no row padding: a 100x50 image gives 100*50*3 = 15000 bytes at 24
				// bits and 20000 at 32 bits. At 32 bits each pixel's fourth byte stays zero,
				// because only the first three bytes are copied in.
				byte[] buffer1Dim = new byte[source.Width * source.Height * sizeInBytes];
				// Aliases the input array, so an in-place hook's writes are what the copy-back
				// loop reads. Only the out-of-place branch points it at a new array.
				byte[] buffer1DimOut = buffer1Dim;
				
				int i1 = 0;
				//riempio l'array con i canali dell'immagine
				for (int y = 0; y < source.PixelMemory.Height; y++)
				{
					byte[] buffer2DimOrig = pixelAccess.GetReadOnlyScanline(y);
					for (int x = 0; x < source.Width; x++)
					{
						// j indexes into the image row and i1 into the packed array. Both advance
						// by sizeInBytes per pixel, so the two layouts stay aligned pixel for
						// pixel.
						int j = x * sizeInBytes;
						buffer1Dim[i1] = buffer2DimOrig[j];
						buffer1Dim[i1 + 1] = buffer2DimOrig[j + 1];
						buffer1Dim[i1 + 2] = buffer2DimOrig[j + 2];
						i1 += sizeInBytes;
					}
				}
				// A zero pointer handed to the hooks; the overrides here do not read it.
				IntPtr retValue = new IntPtr();
				lock (LanrenexMaticCommand.lanrenexMaticSyncObject)
				{
					if (RequiresOutOfPlaceProcessing)
					{
						buffer1DimOut = new byte[buffer1Dim.Length];
						PerformOutOfPlaceLanrenexMaticCommand(retValue, source.Width, source.Height, buffer1Dim, buffer1DimOut);
					}
					else
					{
						PerformLanrenexMaticCommand(retValue, source.Width, source.Height, buffer1Dim);
					}
				}

				i1 = 0;
				//scrivo l'array nell'immagine
				for (int y = 0; y < source.PixelMemory.Height; y++)
				{
					byte[] buffer2DimOut = pixelAccess.AcquireScanline(y);
					for (int x = 0; x < source.Width; x++)
					{
						// Only bytes 0 to 2 of each pixel are written, so on a 32-bit image the
						// fourth byte in the image keeps its old value.
						int j = x * sizeInBytes;
						buffer2DimOut[j] = buffer1DimOut[i1];
						buffer2DimOut[j + 1] = buffer1DimOut[i1 + 1];
						buffer2DimOut[j + 2] = buffer1DimOut[i1 + 2];
						i1 += sizeInBytes;
					}
					// Each row acquired for writing is released before the next row is acquired.
					pixelAccess.ReleaseScanline();
				}
				
				// Returns null once the result is in source's own pixel memory, unlike the early
				// return above, which hands back source itself.
				return null;
			}
		}

		/// <summary>
		/// The default throws, so a subclass whose RequiresOutOfPlaceProcessing is false must
		/// override this hook.
		/// </summary>
		protected virtual void PerformLanrenexMaticCommand(IntPtr retValue, int width, int height, byte[] rgbValues)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reached only when RequiresOutOfPlaceProcessing is true. The default throws, so such a
		/// subclass must override this hook.
		/// </summary>
		protected virtual void PerformOutOfPlaceLanrenexMaticCommand(IntPtr retValue, int width, int height, byte[] rgbValues, byte[] rgbValuesOut)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// No checks are made, so property values such as ShapeReduction reach the native calls
		/// exactly as set.
		/// </summary>
		protected override void VerifyProperties(AtalaImage image)
		{   
		}
	}

	/// <summary>
	/// Declarations for three native libraries. The OM_ entries take the colour planes as separate
	/// R, G and B arrays plus a ref return value. The dm entries take a packed buffer like the one
	/// PerformActualCommand builds.
	/// </summary>
	public static class LanrenexMaticNativeMethods
	{
		[DllImport("LanrenexMatic.dll", EntryPoint = "OM_ENHANCE_Process", ExactSpelling = true,	CallingConvention = CallingConvention.Cdecl)]
		public static extern void EnhanceImageRaw(int width, int height,
		    byte[] inputR, byte[] inputG, byte[] inputB,
		    byte[] outputR, byte[] outputG, byte[] outputB,
		    ref IntPtr lRetValue);

		[DllImport("LanrenexMatic.dll", EntryPoint = "OM_ENHANCE_Process_Advanced", ExactSpelling = true,	CallingConvention = CallingConvention.Cdecl)]
		public static extern void EnhanceImageRawAdvanced(int width, int height,
			float intensity, float white, float black, float contrast, float sigma, bool color,
		    byte[] inputR, byte[] inputG, byte[] inputB,
		    byte[] outputR, byte[] outputG, byte[] outputB,
		    ref IntPtr lRetValue);

		[DllImport("LanrenexMatic.dll", EntryPoint = "OM_ENHANCE_Init", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void InitEnhanceLib(ref IntPtr lRetValue);

		[DllImport("LanrenexMatic.dll", EntryPoint = "OM_REDEYE_Close", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void CloseRedEyeLib(ref IntPtr lRetValue);

		/// <summary>
		/// Eye-detection routines. Init, then find, then count or correct, then dispose; this is
		/// the order RedEyeLanrenexMaticCommand uses.
		/// </summary>
		[DllImport("BerylWpfWrap.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmBerylCorrectEyes(int width, int height, byte[] input, byte[] output, int tolerance_level, int strengh, float intensity);

		[DllImport("BerylWpfWrap.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmBerylDispose();

		[DllImport("BerylWpfWrap.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmBerylEyesNumber();

		[DllImport("BerylWpfWrap.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmBerylFindEyes(int width, int height, byte[] input);
		
		/// <summary>
		/// The path string is marshalled as ANSI, which is the DllImport default when no CharSet is
		/// given.
		/// </summary>
		[DllImport("BerylWpfWrap.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmBerylInit(string XmlPath);

		[DllImport("BerylWpfWrap.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmBerylShowEyes(int width, int height, byte[] input, byte[] output, int tolerance_level);

		[DllImport("JadeWpfWrapx86.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmJadeDispose();

		[DllImport("JadeWpfWrapx86.dll", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void dmJadeEnhance(int width, int height, byte[] input, byte[] output,
			int colorCorrectionFlag, int contrastEnhancheFlag, float contrastEnhancheWhite, float contrastEnhancheBlack,
			float transferEnhanceIntensity, float transferEnhanceSigma, int transferEnhanceSensibility,
			int fillLightFlag, float fillLightIntensity, int sharpenFlag, float sharpenIntensity, int skinReduction);

		[DllImport("JadeWpfWrapx86.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmJadeInit(string path);

		[DllImport("LanrenexMatic.dll", EntryPoint = "OM_REDEYE_Init", ExactSpelling = true, CallingConvention = CallingConvention.Cdecl)]
		public static extern void InitRedEyeLib(ref IntPtr lRetValue);
		
		[DllImport("LanrenexMatic.dll", EntryPoint = "OM_REDEYE_Correct", ExactSpelling = true,	CallingConvention = CallingConvention.Cdecl)]
		public static extern void RemoveRedEyeRaw(int width, int height,
		    byte[] inputR, byte[] inputG, byte[] inputB,
		    byte[] outputR, byte[] outputG, byte[] outputB,
		    ref IntPtr lRetValue);
		
		[DllImport("LanrenexMatic.dll", EntryPoint = "OM_REDEYE_Correct_Advanced", ExactSpelling = true,	CallingConvention = CallingConvention.Cdecl)]
		public static extern void RemoveRedEyeRawAdvanced(int width, int height, int steps,
		    byte[] inputR, byte[] inputG, byte[] inputB,
		    byte[] outputR, byte[] outputG, byte[] outputB,
		    ref IntPtr lRetValue);
	}
}
