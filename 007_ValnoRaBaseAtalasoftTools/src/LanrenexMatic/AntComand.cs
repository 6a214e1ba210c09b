/*
 * Image effects built on LanrenexMaticCommand, which copies an image's pixels into one packed byte
 * array, calls PerformLanrenexMaticCommand on it under a static lock, and writes the array back
 * into the image. AntSimplifyCommand, AntEnhanceCommand and AntTiltCommand each pass that array to
 * a native routine as both input and output, along with their own property values. The copy-back
 * then reads the routine's result from the same array. RedEyeLanrenexMaticCommand instead runs a
 * native eye-detection sequence on the array and corrects it only when at least one eye is
 * reported.
 */
using System;
using System.Drawing;
using Atalasoft.Imaging;
using Atalasoft.Imaging.ImageProcessing;
using ValnoRa.Base.AtalasoftTools;

namespace ValnoRa.Base.AtalasoftTools.LanrenexMatic
{
	public class ParrotSmoothCommand : LanrenexMaticCommand
	{
		public ParrotSmoothCommand()
		{
			this.Sensibility = 0.1f;
			this.Intensity = 2;
		}

		public int Intensity { get; set; }

		public float Sensibility { get; set; }
	}

	public class AntSimplifyCommand : LanrenexMaticCommand
	{
		public AntSimplifyCommand()
		{
			this.ShapeReduction = 4;
			this.EdgeSensibility = 2.0f;
			this.ColorSaturation = 0.8f;
		}

		/// <summary>
		/// Color intensity
		/// </summary>
		public float ColorSaturation { get; set; }

		/// <summary>
		/// Edge intensity
		/// </summary>
		public float EdgeSensibility { get; set; }

		/// <summary>
		/// Shape reduction (1-20)
		/// </summary>
		public int ShapeReduction { get; set; }

		/// <summary>
		/// Passing rgbValues as both input and output makes the routine work in place. The base
		/// class expects this when RequiresOutOfPlaceProcessing is false, because it copies back
		/// from that same array.
		/// </summary>
		protected override void PerformLanrenexMaticCommand(IntPtr retValue, int width, int height, byte[] rgbValues)
		{
			LanrenexGramNativeMethods.dmAntSimplify32(width, height, rgbValues, rgbValues, this.ShapeReduction, this.EdgeSensibility, this.ColorSaturation);
		}
	}

	public class AntEnhanceCommand : LanrenexMaticCommand
	{
		public AntEnhanceCommand()
		{
			this.Intensity = 0.2f;
		}

		/// <summary>
		/// Enhancing intensity
		/// </summary>
		public float Intensity { get; set; }

		protected override void PerformLanrenexMaticCommand(IntPtr retValue, int width, int height, byte[] rgbValues)
		{
			LanrenexGramNativeMethods.dmAntEnhance32(width, height, rgbValues, rgbValues, this.Intensity);
		}
	}

	public class AntTiltCommand : LanrenexMaticCommand
	{
		public AntTiltCommand()
		{
			this.SmoothIntensity = 0.5f;
			this.Distortion = 0.0f;
			this.X0 = 0.1f;
			this.X1 = 0.4f;
			this.Y0 = 0.9f;
			this.Y1 = 0.6f;
		}

		public float Distortion { get; set; }

		public float SmoothIntensity { get; set; }

		/// <summary>
		/// Popup X0 coordinate (solid area)
		/// </summary>
		public float X0 { get; set; }

		/// <summary>
		/// Popup X1 coordinate (blur area)
		/// </summary>
		public float X1 { get; set; }

		/// <summary>
		/// Popup Y0 coordinate (blur area)
		/// </summary>
		public float Y0 { get; set; }

		/// <summary>
		/// Popup Y1 coordinate (solid area)
		/// </summary>
		public float Y1 { get; set; }

		protected override void PerformLanrenexMaticCommand(IntPtr retValue, int width, int height, byte[] rgbValues)
		{
			LanrenexGramNativeMethods.dmAntTiltShift32(width, height, rgbValues, rgbValues, this.SmoothIntensity, this.Distortion, this.X0, this.X1, this.Y0, this.Y1);
		}
	}

	public class RedEyeLanrenexMaticCommand : LanrenexMaticCommand
	{
		private readonly int tolerance = 0;

		public RedEyeLanrenexMaticCommand(int tolerance)
		{
			this.tolerance = tolerance;
		}

		/// <summary>
		/// A tolerance of zero or less skips every native call and leaves the pixels as they were.
		/// </summary>
		protected override void PerformLanrenexMaticCommand(IntPtr retValue, int width, int height, byte[] rgbValues)
		{
			if (this.tolerance > 0)
			{
				string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "frontalface.xml");

				// Init comes before the try, so dmBerylDispose in the finally runs only after init
				// has returned. It still runs if finding, counting or correcting throws.
				LanrenexMaticNativeMethods.dmBerylInit(path);
				try
				{
					LanrenexMaticNativeMethods.dmBerylFindEyes(width, height, rgbValues);
					int eyesNumber = LanrenexMaticNativeMethods.dmBerylEyesNumber();
					if (eyesNumber > 0)
					{
						int strength = 4;
						float intensity = 0.9f;
						// The constructor's tolerance is shifted down by one, so a tolerance of 1
						// reaches the native call as level 0, and 5 as 4.
						LanrenexMaticNativeMethods.dmBerylCorrectEyes(width, height, rgbValues, rgbValues, tolerance - 1, strength, intensity);
					}
				}
				finally
				{
					LanrenexMaticNativeMethods.dmBerylDispose();
				}
			}
		}
	}
}
