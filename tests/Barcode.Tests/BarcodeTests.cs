using System;
using System.Drawing;
using System.IO;
using BARCODELib;
using ValnoRa.DiLand.WindowsApp.Receipts.ReceiptPrinters;
using Xunit;
using ZXing;

namespace Barcode.Tests
{
	public class BarcodeTests
	{
		// 046's ActiveBarcodeForm, as the receipt printers' GS1 Data Matrix export runs it.
		static Result Export(TypeConstants type, string text)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
			using (var form = new ActiveBarcodeForm())
			{
				form.ExportBarcode(type, text, path, 400, 400);
			}
			using (var bitmap = (Bitmap)Image.FromFile(path))
			{
				Assert.Equal(new Size(400, 400), bitmap.Size);
				return new BarcodeReader { Options = { PossibleFormats = new[] { BarcodeFormat.DATA_MATRIX } } }.Decode(bitmap);
			}
		}

		[Fact]
		public void ExportBarcodeWritesADataMatrixThatDecodesToTheText()
		{
			// GS1: AIs lose their brackets, <FNC1> separates, and a leading FNC1 marks the symbol GS1 (]d2).
			var gs1 = Export(TypeConstants.CODEGS1DATAMATRIX, "(91)4711<FNC1>(240)A-12<FNC1>(30)5");
			Assert.Equal("\u001d914711\u001d240A-12\u001d305", gs1.Text);
			Assert.Equal("]d2", gs1.ResultMetadata[ResultMetadataType.SYMBOLOGY_IDENTIFIER]);
			var plain = Export(TypeConstants.CODEDATAMATRIX, "(91)4711");
			Assert.Equal("(91)4711", plain.Text);
			Assert.Equal("]d1", plain.ResultMetadata[ResultMetadataType.SYMBOLOGY_IDENTIFIER]);
		}
	}
}
