// Stand-in for Aurigma Graphics Mill's PSD codec (not served): layers read through Magick.NET; template parts
// (smart objects, text) are not available.
using System;
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.Transforms;
using ImageMagick;

namespace Aurigma.GraphicsMill.Codecs.Psd
{
	public enum FrameType
	{
		Raster,
		SmartObject
	}

	public class PsdReader : IDisposable
	{
		private readonly MagickImageCollection images;

		// The first image is the merged one, the layers follow it.
		public PsdReader(string path)
		{
			images = new MagickImageCollection(path, MagickFormat.Psd);
			Frames = images.Skip(1).Select((image, i) => new PsdFrame { image = (MagickImage)image, index = i }).ToList();
		}

		public List<PsdFrame> Frames { get; }

		public int Width => (int)images[0].Width;

		public int Height => (int)images[0].Height;

		public float DpiX => (float)images[0].Density.X;

		public float DpiY => (float)images[0].Density.Y;

		public void Dispose()
		{
			images.Dispose();
		}
	}

	// Magick.NET gives no layer id, lock or kind: Id is the layer's position, every layer is unlocked raster.
	public class PsdFrame : IDisposable
	{
		internal MagickImage image;
		internal int index;

		public string Name => image.Label;

		public int X => image.Page.X;

		public int Y => image.Page.Y;

		public int Width => (int)image.Width;

		public int Height => (int)image.Height;

		public bool IsVisible => image.GetArtifact("psd:layer.visible") != "0";

		public float Opacity => float.Parse(image.GetArtifact("psd:layer.opacity") ?? "255") / 255f;

		public int Id => index;

		public int Index => index;

		public bool IsLocked => false;

		public FrameType Type => FrameType.Raster;

		public float DpiX => (float)image.Density.X;

		public float DpiY => (float)image.Density.Y;

		public Bitmap GetBitmap()
		{
			return new Bitmap { Image = (MagickImage)image.Clone() };
		}

		public GraphicsContainer ToGraphicsContainer(ImageReader reader, ResizeMode resizeMode)
		{
			throw Templates.PsdProcessor.NotAvailable();
		}

		public void Dispose()
		{
		}
	}

	public class PsdTextFrame : PsdFrame
	{
		public string GetFormattedText()
		{
			throw Templates.PsdProcessor.NotAvailable();
		}
	}
}
