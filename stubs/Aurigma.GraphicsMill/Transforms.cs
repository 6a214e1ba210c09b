// Stand-in for Aurigma Graphics Mill transforms (not served): resize, rotate and resolution through Magick.NET.
using System.Drawing;
using ImageMagick;

namespace Aurigma.GraphicsMill.Transforms
{
	public enum ResizeMode
	{
		// Stretches to the exact size.
		ImageFill,
		// Keeps the aspect ratio and covers the whole size.
		FillProportional
	}

	public enum ResizeInterpolationMode
	{
	}

	public class Resize : PipelineElement
	{
		private readonly MagickGeometry geometry;

		public Resize(Size size, ResizeInterpolationMode interpolationMode, ResizeMode resizeMode)
		{
			geometry = new MagickGeometry((uint)size.Width, (uint)size.Height);
			geometry.IgnoreAspectRatio = resizeMode == ResizeMode.ImageFill;
			geometry.FillArea = resizeMode == ResizeMode.FillProportional;
		}

		internal override MagickImage Process(MagickImage image)
		{
			image.Resize(geometry);
			return image;
		}
	}

	public class Rotate : PipelineElement
	{
		private readonly float angle;
		private readonly Color background;

		public Rotate(float angle, Color background)
		{
			this.angle = angle;
			this.background = background;
		}

		internal override MagickImage Process(MagickImage image)
		{
			image.BackgroundColor = background.Value;
			image.Rotate(angle);
			return image;
		}
	}

	public class ResolutionModifier : PipelineElement
	{
		private readonly Density density;

		public ResolutionModifier(int dpiX, int dpiY)
		{
			density = new Density(dpiX, dpiY, DensityUnit.PixelsPerInch);
		}

		internal override MagickImage Process(MagickImage image)
		{
			image.Density = density;
			return image;
		}
	}
}
