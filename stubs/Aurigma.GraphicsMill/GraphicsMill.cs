// Stand-in for Aurigma Graphics Mill (not served): pipeline, colours and bitmap, doing the work through Magick.NET.
using System;
using System.Collections.Generic;
using ImageMagick;

namespace Aurigma.GraphicsMill
{
	// One step of a pipeline: a reader gives the image, a transform changes it, a writer stores it.
	public abstract class PipelineElement : IDisposable
	{
		internal abstract MagickImage Process(MagickImage image);

		public virtual void Dispose()
		{
		}

		public static Pipeline operator +(PipelineElement a, PipelineElement b)
		{
			Pipeline pipeline = new Pipeline();
			pipeline.Add(a);
			pipeline.Add(b);
			return pipeline;
		}
	}

	public class Pipeline
	{
		private readonly List<PipelineElement> elements = new List<PipelineElement>();

		public void Add(PipelineElement element)
		{
			elements.Add(element);
		}

		public void Run()
		{
			MagickImage image = null;
			foreach (PipelineElement element in elements)
				image = element.Process(image);
		}

		public static void Run(Pipeline pipeline)
		{
			pipeline.Run();
		}

		public void DisposeAllElements()
		{
			foreach (PipelineElement element in elements)
				element.Dispose();
		}
	}

	public class Color
	{
		internal MagickColor Value;

		public static Color FromGdiPlusColor(System.Drawing.Color color)
		{
			return new Color { Value = MagickColor.FromRgba(color.R, color.G, color.B, color.A) };
		}
	}

	public class RgbColor : Color
	{
		public static readonly RgbColor White = new RgbColor { Value = MagickColors.White };
	}

	public enum PixelFormat
	{
		Format24bppRgb
	}

	public class Bitmap : IDisposable
	{
		internal MagickImage Image;

		public void Save(string path, Codecs.PngSettings settings)
		{
			Image.Write(path, MagickFormat.Png);
		}

		public void Dispose()
		{
			Image.Dispose();
		}
	}
}
