// Replacement for BarcodeLib (not served): the members the callers use. ZXing.Net draws the bars.
using System;
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
	public enum TYPE
	{
		EAN13
	}

	public class Barcode : IDisposable
	{
		public TYPE EncodedType { get; set; }

		public bool IncludeLabel { get; set; }

		public Font LabelFont { get; set; }

		public Image Encode(TYPE type, string data)
		{
			EncodedType = type;
			var writer = new BarcodeWriter
			{
				Format = BarcodeFormat.EAN_13,
				Options = new EncodingOptions { Width = 300, Height = 150, PureBarcode = !IncludeLabel }
			};
			return writer.Write(data);
		}

		public void Dispose()
		{
			if (LabelFont != null)
				LabelFont.Dispose();
		}
	}
}
