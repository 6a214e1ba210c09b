// Stand-in for Aurigma Graphics Mill's PDF reader (not served): pages rasterised by PDFium through Docnet.Core.
using System;
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Docnet.Core;
using Docnet.Core.Models;
using Docnet.Core.Readers;
using ImageMagick;

namespace Aurigma.GraphicsMill.Codecs
{
	public class PdfReader : IDisposable
	{
		private readonly IDocReader document;

		// PDFium takes one scale for both axes; dpiX gives it.
		public PdfReader(string path, float dpiX, float dpiY)
		{
			document = DocLib.Instance.GetDocReader(path, new PageDimensions(dpiX / 72.0));
			Frames = Enumerable.Range(0, document.GetPageCount()).Select(i => new PdfFrame { document = document, index = i, dpi = dpiX }).ToList();
		}

		public List<PdfFrame> Frames { get; }

		public void Dispose()
		{
			document.Dispose();
		}
	}

	public class PdfFrame
	{
		internal IDocReader document;
		internal int index;
		internal float dpi;

		public GraphicsContainer GetContent()
		{
			using (IPageReader page = document.GetPageReader(index))
			{
				MagickImage image = new MagickImage();
				image.ReadPixels(page.GetImage(), new PixelReadSettings((uint)page.GetPageWidth(), (uint)page.GetPageHeight(), StorageType.Char, PixelMapping.BGRA));
				image.Density = new Density(dpi);
				return new GraphicsContainer { Image = image };
			}
		}
	}
}
