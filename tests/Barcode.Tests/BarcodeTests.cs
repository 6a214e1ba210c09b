using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AxBARCODELib;
using BARCODELib;
using Xunit;
using ZXing;

namespace Barcode.Tests
{
	public class BarcodeTests
	{
		// The steps of 046's ActiveBarcodeForm: the designer's host on a form, then ExportBarcode.
		static Result Export(TypeConstants type, string text)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
			using (var form = new Form())
			{
				var axBarcode = new AxBarcode();
				((System.ComponentModel.ISupportInitialize)axBarcode).BeginInit();
				axBarcode.Size = new Size(400, 400);
				form.Controls.Add(axBarcode);
				((System.ComponentModel.ISupportInitialize)axBarcode).EndInit();
				axBarcode.BackColor = Color.White;
				axBarcode.Type = type;
				axBarcode.Text = text;
				axBarcode.ShowText = false;
				axBarcode.SaveAsPNGBySize(path, 400, 400);
			}
			using (var bitmap = (Bitmap)Image.FromFile(path))
			{
				Assert.Equal(new Size(400, 400), bitmap.Size);
				return new BarcodeReader { Options = { PossibleFormats = new[] { BarcodeFormat.DATA_MATRIX } } }.Decode(bitmap);
			}
		}

		[Fact]
		public void SaveAsPngBySizeWritesADataMatrixThatDecodesToTheText()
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
