using System;
using System.Drawing;
using System.IO;
using IXVONO.Imaging.ImageProcess;
using ValnoRa.Printer;
using Xunit;

namespace FirstParts.Tests
{
	public class FirstPartsTests
	{
		static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void PreparedImageIsTurnedAndCroppedToThePage()
		{
			// Landscape 300x200, left half red, right half blue, printed on a portrait 85x110 page.
			string path = Path.Combine(TempDir(), "in.png");
			using (var bmp = new Bitmap(300, 200))
			using (var g = Graphics.FromImage(bmp))
			{
				g.FillRectangle(Brushes.Red, 0, 0, 150, 200);
				g.FillRectangle(Brushes.Blue, 150, 0, 150, 200);
				bmp.Save(path);
			}
			using (var image = (Bitmap)CommonUtils.GetPreparedImage(path, 85, 110))
			{
				Assert.Equal(new Size(200, 259), image.Size);
				Assert.Equal(Color.Red.ToArgb(), image.GetPixel(100, 0).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(100, 258).ToArgb());
			}
		}

		[Fact]
		public void MakeupEngineRefusesMissingUnsignedAndTamperedLicences()
		{
			string dir = TempDir();
			var engine = new MakeupEngine();
			Assert.NotEqual(LibraryEngineBase.E_Initialize.E_OK, engine.Initialize(Path.Combine(dir, "license.lic")));

			string terms = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
				"<s>2000-01-01</s><e>2999-01-01</e><u>kiosk</u><n>IXVONO.Imaging.ImageProcess.MakeupEngine</n><p>1452|0000|Dai Nippon Printing Printer</p>"));
			string unsigned = Path.Combine(dir, "unsigned.lic");
			new IXVONO.Imaging.ImageProcess.Security.License { t = terms }.Save(unsigned);
			Assert.NotEqual(LibraryEngineBase.E_Initialize.E_OK, engine.Initialize(unsigned));

			string tampered = Path.Combine(dir, "tampered.lic");
			new IXVONO.Imaging.ImageProcess.Security.License { t = terms, s = Convert.ToBase64String(new byte[600]) }.Save(tampered);
			Assert.NotEqual(LibraryEngineBase.E_Initialize.E_OK, engine.Initialize(tampered));

			using (var bmp = new Bitmap(4, 4))
			using (var result = new Bitmap(4, 4))
				Assert.Equal(IMEngine.E_ImageProcess.E_LICENSE_INVALID, engine.IMEngine.ImageProcess(bmp, result, "soft.ini"));
		}
	}
}
