/*
 * Two more effects that work on the packed buffer from LanrenexMaticCommand, and the native
 * declarations behind them. SquidCommand resets and then fills a native list of five shadow rules,
 * filters the buffer, and applies the rules, all in place. ParrotTransferCommand initialises its
 * native library once per process. It then loads a profile image from disk as raw bytes plus its
 * size and passes both, with its settings, to the transfer routine.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing;
using ValnoRa.Base.AtalasoftTools;

namespace ValnoRa.Base.AtalasoftTools.LanrenexMatic
{
	public class SquidCommand : LanrenexMaticCommand
	{
		/// <summary>
		/// Every Dark and Bright factor defaults to 1, so all five rule colours, midpoints
		/// included, start at 1.
		/// </summary>
		public SquidCommand()
		{
			this.Center = 1;
			this.Border = 0.2f;
			this.Intensity = 1f;
			this.BrightR = 1f;
			this.BrightG = 1f;
			this.BrightB = 1f;
			this.DarkR = 1f;
			this.DarkG = 1f;
			this.DarkB = 1f;
		}

		public float Border { get; set; }

		public float BrightB { get; set; }

		public float BrightG { get; set; }

		public float BrightR { get; set; }

		public float Center { get; set; }

		public float DarkB { get; set; }

		public float DarkG { get; set; }

		public float DarkR { get; set; }

		public float Intensity { get; set; }

		protected override void PerformLanrenexMaticCommand(IntPtr retValue, int width, int height, byte[] rgbValues)
		{
			// Called first on every run so the rule list starts fresh before this run's five rules
			// are added. The method keeps the order reset, add rules, filter, apply.
			LanrenexGramNativeMethods.dmSquidResetShadowRules32();
			// Each midpoint is the mean of one channel's dark and bright factors: DarkR 0.5 and
			// BrightR 1.5 give 1.0.
			float rgbMidR = (DarkR + BrightR) * 0.5f;
			float rgbMidG = (DarkG + BrightG) * 0.5f;
			float rgbMidB = (DarkB + BrightB) * 0.5f;
			// shadow RGB values
			LanrenexGramNativeMethods.dmSquidAddShadowRule32(0, 1, 0, this.DarkR, this.DarkG, this.DarkB);
			// With the level-0 rule above, levels 0 and 51 use the dark colour, 153 the bright
			// one, and 204 and 255 the midpoint. Every rule passes 1 as method and 0 as reference,
			// which are the values of DM_SHADOW_METHOD_MUL and DM_SHADOW_REF_GRAYVALUE in the
			// enums below.
			LanrenexGramNativeMethods.dmSquidAddShadowRule32(51, 1, 0, this.DarkR, this.DarkG, this.DarkB);
			LanrenexGramNativeMethods.dmSquidAddShadowRule32(153, 1, 0, this.BrightR,  this.BrightG,  this.BrightB);
			LanrenexGramNativeMethods.dmSquidAddShadowRule32(204, 1, 0, rgbMidR, rgbMidG, rgbMidB);
			LanrenexGramNativeMethods.dmSquidAddShadowRule32(255, 1, 0, rgbMidR, rgbMidG, rgbMidB);

			// The filter runs before the rules are applied, and both write back into rgbValues, so
			// the shadows act on the filtered pixels.
			LanrenexGramNativeMethods.dmSquidFilter32(width, height, rgbValues, rgbValues, this.Border, this.Center, this.Intensity);

			LanrenexGramNativeMethods.dmSquidApplyShadows32(width, height, rgbValues, rgbValues);
		}
	}

	public class ParrotTransferCommand : LanrenexMaticCommand
	{
		/// <summary>
		/// Static, so dmParrotInit32 runs once per process for all instances. The check and the set
		/// both happen inside the base class lock, so two first runs on different threads cannot
		/// both call it.
		/// </summary>
		private static bool isInitialized = false;

		private readonly string profileFileName = string.Empty;

		/// <summary>
		/// The profile path is read only when the command runs, and Image.FromFile throws at that
		/// point if the file is missing or is not a readable image.
		/// </summary>
		public ParrotTransferCommand(string profileFileName)
		{
			this.profileFileName = profileFileName;
			this.Intensity = 1.0f;
			this.GradientLimit = 4;
			this.Preciseness = 1.0f;
			this.BlackEnhance = 0.0f;
			this.WhiteEnhance = 0.0f;
		}

		public float BlackEnhance { get; set; }

		public int GradientLimit { get; set; }

		public float Intensity { get; set; }
		
		public float Preciseness { get; set; }
		
		public float WhiteEnhance { get; set; }

		protected override void PerformLanrenexMaticCommand(IntPtr retValue, int width, int height, byte[] rgbValues)
		{
			if (!ParrotTransferCommand.isInitialized)
			{
				LanrenexGramNativeMethods.dmParrotInit32();
				ParrotTransferCommand.isInitialized = true;
			}

			// enhance is 1 when either enhance value is above zero. WhiteEnhance 0.3 with
			// BlackEnhance 0 gives 1; both at 0 give 0, and negative values also leave it at 0.
			int enhance = 0;
			if (this.WhiteEnhance > 0.0f || this.BlackEnhance > 0.0f)
			{
				enhance = 1;
			}

			// The profile is opened twice: once in ReadBytes for its raw pixel bytes, and once
			// here for the width and height passed alongside them.
			byte[] buffer1Dim = ReadBytes(this.profileFileName);
			using (Image image = Image.FromFile(this.profileFileName))
			{
				//ATTENZIONE: IL PROFILE DEVE ESSERE UN'IMMAGINE CON INDICI CORRISPONDENTI AI COEFFICIENTI DI TASSELLAZIONE:
				//Es. INDICE (0;0) COEFFICIENTE (0;0); (1;0) COEFFICIENTE (1;0) ecc...
				//NON VALIDA UN'IMMAGINE REALE (Es. PICCOLA TAVOLOZZA 8x8)
				LanrenexGramNativeMethods.dmParrotTransfer32(width, height, rgbValues, rgbValues, image.Width, image.Height, buffer1Dim,
					this.Intensity, enhance, this.WhiteEnhance, this.BlackEnhance, this.GradientLimit, this.Preciseness); 
			}
		}

		/// <summary>
		/// Returns a copy of the bitmap's locked pixel data in the bitmap's own pixel format,
		/// including any row padding. Because it is a copy, it stays valid after UnlockBits and
		/// disposal.
		/// </summary>
		private byte[] ReadBytes(string path)
		{
			using (Bitmap bitmap = (Bitmap)Image.FromFile(path))
			{
				int width = bitmap.Width;
				int height = bitmap.Height;
				System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), 
					System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
				IntPtr pixels = data.Scan0;
				int bytesPerPixel = data.Stride / data.Width;
				// The size covers whole padded rows: a 10x4 image at 24 bits has Stride 32, which
				// gives 128 bytes rather than 120.
				int size = data.Stride * data.Height;

				byte[] rgbValues = new byte[size];
				Marshal.Copy(pixels, rgbValues, 0, size);
				for (int x = 0; x < width; x++)
				{
					for (int y = 0; y < height; y++)
					{
						int dataIndex = y * data.Stride + x * bytesPerPixel;
						byte bB = rgbValues[dataIndex];
						byte bG = rgbValues[dataIndex + 1];
						byte bR = rgbValues[dataIndex + 2];
					}
				}

				bitmap.UnlockBits(data);
				return rgbValues;
			}
		}
	}

	/// <summary>
	/// Native declarations grouped by library. Each routine is declared twice, from the x86 DLL
	/// with a 32 suffix and from the x64 DLL with a 64 suffix, both bound to the same entry point
	/// through EntryPoint. The commands here call only the 32 forms.
	/// </summary>
	public static class LanrenexGramNativeMethods
	// ***
	// *** AntWpfWrap.dll Imports
	// ***
	{
		[DllImport(@"AntWpfWrapx86.dll", EntryPoint = "dmAntEnhance", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmAntEnhance32(int w, int h, byte[] input, byte[] output, float intensity);

		[DllImport(@"AntWpfWrapx64.dll", EntryPoint = "dmAntEnhance", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmAntEnhance64(int w, int h, byte[] input, byte[] output, float intensity);

		[DllImport(@"AntWpfWrapx86.dll", EntryPoint = "dmAntSimplify", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmAntSimplify32(int w, int h, byte[] input, byte[] output, int shapeInt, float sensibility, float colorInt);

		[DllImport(@"AntWpfWrapx64.dll", EntryPoint = "dmAntSimplify", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmAntSimplify64(int w, int h, byte[] input, byte[] output, int shapeInt, float sensibility, float colorInt);

		[DllImport(@"AntWpfWrapx86.dll", EntryPoint = "dmAntTiltShift", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmAntTiltShift32(int w, int h, byte[] input, byte[] output, float intensity, float distortion, float x0, float x1, float y0, float y1);

		[DllImport(@"AntWpfWrapx64.dll", EntryPoint = "dmAntTiltShift", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmAntTiltShift64(int w, int h, byte[] input, byte[] output, float intensity, float distortion, float x0, float x1, float y0, float y1);

		// ***
		// *** ParrotWpfWrap.dll Imports
		// ***
		[DllImport(@"ParrotWpfWrapx86.dll", EntryPoint = "dmParrotInit", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmParrotInit32();

		[DllImport(@"ParrotWpfWrapx64.dll", EntryPoint = "dmParrotInit", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmParrotInit64();

		[DllImport(@"ParrotWpfWrapx86.dll", EntryPoint = "dmParrotSmooth", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmParrotSmooth32(int width, int height, byte[] oriPixels, byte[] inPixels, byte[] outPixels, float alfa, int times);

		[DllImport(@"ParrotWpfWrapx64.dll", EntryPoint = "dmParrotSmooth", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmParrotSmooth64(int width, int height, byte[] oriPixels, byte[] inPixels, byte[] outPixels, float alfa, int times);

		/// <summary>
		/// ParrotTransferCommand passes the same array as inPixels and outPixels, takes profWidth
		/// and profHeight from the profile image, and takes profilePixels from ReadBytes.
		/// </summary>
		[DllImport(@"ParrotWpfWrapx86.dll", EntryPoint = "dmParrotTransfer", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmParrotTransfer32(int width, int height, byte[] inPixels, byte[] outPixels, int profWidth, int profHeight, byte[] profilePixels, 
			float intensity, int enhance, float whiteEnhanceIntensity, float blackEnhanceIntensity, int gradientLimit, float preciseness);

		[DllImport(@"ParrotWpfWrapx64.dll", EntryPoint = "dmParrotTransfer", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmParrotTransfer64(int width, int height, byte[] inPixels, byte[] outPixels, int profWidth, int profHeight, byte[] profilePixels,
			float intensity, int enhance, float whiteEnhanceIntensity, float blackEnhanceIntensity, int gradientLimit, float preciseness);

		// ***
		// *** SquidWpfWrap.dll Imports
		// ***
		[DllImport(@"SquidWpfWrapx86.dll", EntryPoint = "dmSquidAddShadowRule", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmSquidAddShadowRule32(byte level, int method, int reference, float r, float g, float b);

		/// <summary>
		/// As in the x86 form above, level is a byte, so rule levels run from 0 to 255. Method and
		/// reference take the integer values of the two enums below.
		/// </summary>
		[DllImport(@"SquidWpfWrapx64.dll", EntryPoint = "dmSquidAddShadowRule", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmSquidAddShadowRule64(byte level, int method, int reference, float r, float g, float b);

		[DllImport(@"SquidWpfWrapx86.dll", EntryPoint = "dmSquidApplyShadows", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmSquidApplyShadows32(int width, int height, byte[] inPixels, byte[] outPixels);

		[DllImport(@"SquidWpfWrapx64.dll", EntryPoint = "dmSquidApplyShadows", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmSquidApplyShadows64(int width, int height, byte[] inPixels, byte[] outPixels);

		[DllImport(@"SquidWpfWrapx86.dll", EntryPoint = "dmSquidDispose", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern void dmSquidDispose32();

		[DllImport(@"SquidWpfWrapx64.dll", EntryPoint = "dmSquidDispose", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern void dmSquidDispose64();

		/// <summary>
		/// SquidCommand passes Border, Center and Intensity as border, center and ex, in that
		/// order.
		/// </summary>
		[DllImport(@"SquidWpfWrapx86.dll", EntryPoint = "dmSquidFilter", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmSquidFilter32(int width, int height, byte[] inPixels, byte[] outPixels, float border, float center, float ex);

		[DllImport(@"SquidWpfWrapx64.dll", EntryPoint = "dmSquidFilter", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmSquidFilter64(int width, int height, byte[] inPixels, byte[] outPixels, float border, float center, float ex);

		[DllImport(@"SquidWpfWrapx86.dll", EntryPoint = "dmSquidInit", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmSquidInit32();

		[DllImport(@"SquidWpfWrapx64.dll", EntryPoint = "dmSquidInit", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmSquidInit64();

		[DllImport(@"SquidWpfWrapx86.dll", EntryPoint = "dmSquidResetShadowRules", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmSquidResetShadowRules32();

		[DllImport(@"SquidWpfWrapx64.dll", EntryPoint = "dmSquidResetShadowRules", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		public static extern int dmSquidResetShadowRules64();
	}

	/// <summary>
	/// SquidCommand passes the integer 1, this enum's MUL value, directly as each rule's method.
	/// </summary>
	public enum dmShadowMethod
	{
		DM_SHADOW_METHOD_ADD = 0,
		DM_SHADOW_METHOD_MUL = 1,
	}

	/// <summary>
	/// Each rule in SquidCommand passes 0 here, the gray-value reference.
	/// </summary>
	public enum dmShadowReference
	{
		//! pixels colorized according to their light/dark value
		DM_SHADOW_REF_GRAYVALUE = 0,
		//! pixels colorized according to their saturation
		DM_SHADOW_REF_SATURATION = 1,
	}
}
