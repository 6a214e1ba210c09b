// Replacement for the ThoughtWorks QR code encoder (not served): the members the callers use.
// QRCoder computes the modules; they are drawn here with System.Drawing, QRCodeScale pixels each.
using System.Drawing;
using QRCoder;

namespace ThoughtWorks.QRCode.Codec
{
	public class QRCodeEncoder
	{
		public enum ERROR_CORRECTION { L, M, Q, H }

		public QRCodeEncoder()
		{
			QRCodeErrorCorrect = ERROR_CORRECTION.M;
			QRCodeScale = 4;
		}

		public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

		public int QRCodeScale { get; set; }

		/// <summary>
		/// 0 chooses the smallest version that holds the data.
		/// </summary>
		public int QRCodeVersion { get; set; }

		public Bitmap Encode(string content)
		{
			using (var generator = new QRCodeGenerator())
			{
				var level = (QRCodeGenerator.ECCLevel)(int)QRCodeErrorCorrect;
				var data = generator.CreateQrCode(content, level, false, false, QRCodeGenerator.EciMode.Default, QRCodeVersion > 0 ? QRCodeVersion : -1);
				int count = data.ModuleMatrix.Count;
				var bitmap = new Bitmap(count * QRCodeScale, count * QRCodeScale);
				using (var g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					for (int y = 0; y < count; y++)
						for (int x = 0; x < count; x++)
							if (data.ModuleMatrix[y][x])
								g.FillRectangle(Brushes.Black, x * QRCodeScale, y * QRCodeScale, QRCodeScale, QRCodeScale);
				}
				return bitmap;
			}
		}
	}
}
