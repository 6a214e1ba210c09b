// Stand-in for Aurigma Graphics Mill's PSD template processor (not served): no package here renders PSD smart
// objects and text layers, so Render says so with a NotSupportedException.
using System;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.Codecs.Psd;

namespace Aurigma.GraphicsMill.Templates
{
	public class PsdProcessor
	{
		public PsdProcessor(FontResolver fontResolver)
		{
		}

		public Func<PsdProcessor, PsdFrame, GraphicsContainer> FrameCallback { get; set; }

		public Func<PsdProcessor, PsdTextFrame, string, Text> TextCallback { get; set; }

		public Func<PsdProcessor, PsdTextFrame, string> StringCallback { get; set; }

		public GraphicsContainer ProcessFrame(PsdFrame frame)
		{
			throw NotAvailable();
		}

		public Text ProcessText(PsdTextFrame frame)
		{
			throw NotAvailable();
		}

		public void Render(string templatePath, string outputPath)
		{
			throw NotAvailable();
		}

		internal static NotSupportedException NotAvailable()
		{
			return new NotSupportedException("PSD template rendering (smart objects, text layers) is not available: the replacement of Aurigma Graphics Mill in stubs/Aurigma.GraphicsMill has no PSD template engine.");
		}
	}
}
