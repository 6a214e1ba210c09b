// Stand-in for Aurigma Graphics Mill advanced drawing (not served): a page image drawn over a background through
// Magick.NET; fonts and text are kept only for the PSD template stand-in.
using System;
using ImageMagick;

namespace Aurigma.GraphicsMill.AdvancedDrawing
{
	public class GraphicsContainer : IDisposable
	{
		internal MagickImage Image;

		public void Dispose()
		{
			Image.Dispose();
		}
	}

	public class ImageGenerator : PipelineElement
	{
		private readonly GraphicsContainer content;
		private readonly RgbColor background;
		private MagickImage image;

		// The result has no alpha channel, as 24 bits per pixel RGB asks.
		public ImageGenerator(GraphicsContainer content, PixelFormat pixelFormat, RgbColor background)
		{
			this.content = content;
			this.background = background;
		}

		internal override MagickImage Process(MagickImage previous)
		{
			image = new MagickImage(background.Value, content.Image.Width, content.Image.Height);
			image.Composite(content.Image, CompositeOperator.Over);
			image.Density = content.Image.Density;
			return image;
		}

		public override void Dispose()
		{
			image?.Dispose();
		}
	}

	public class FontResolver
	{
		public FontResolver(string name)
		{
		}

		public void AddSource(FileSystemSource source)
		{
		}
	}

	public class FileSystemSource
	{
		public FileSystemSource(string path)
		{
		}
	}

	public class Text
	{
		public string String { get; set; }
	}
}
