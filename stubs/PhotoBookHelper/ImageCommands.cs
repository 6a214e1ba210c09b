// Part of the replacement of PhotoBook PLUS's helper program: the image commands that 043's
// ImageCorrection writes (<Commands> of Crop, Resize, Correction, Blackwhite, Sepia, Retro, Mirror and a
// filter's elements of those kinds), applied in their order through System.Drawing. A Correction
// value counts the steps of the editor's buttons, one step being 5 %. Resize fits the image within
// the size given, never enlarging it. The result keeps the source's format (PNG stays
// PNG, anything else is written as JPEG). Red-eye removal (Redeye) needs an eye finder that is not
// rebuilt here: that command, like any element not listed, leaves the image as it is.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace PhotoBookHelper
{
	internal static class ImageCommands
	{
		private static readonly double[] Sepia = { .393, .769, .189, 0, .349, .686, .168, 0, .272, .534, .131, 0 };

		public static bool Apply(string commands, string source, string destination)
		{
			ImageFormat format;
			var bitmap = Load(source, out format);
			foreach (var command in XElement.Parse(commands).Elements())
			{
				switch (command.Name.LocalName)
				{
					case "Crop":
						var area = Rectangle.Intersect(new Rectangle(Int(command, "X"), Int(command, "Y"), Int(command, "Width"), Int(command, "Height")), new Rectangle(Point.Empty, bitmap.Size));
						bitmap = Replace(bitmap, bitmap.Clone(area, PixelFormat.Format32bppArgb));
						break;
					case "Resize":
						bitmap = Replace(bitmap, Fit(bitmap, Int(command, "Width"), Int(command, "Height")));
						break;
					case "Correction":
						foreach (var value in command.Attributes())
						{
							Correct(bitmap, value.Name.LocalName, double.Parse(value.Value, CultureInfo.InvariantCulture));
						}
						break;
					case "Blackwhite":
						Matrix(bitmap, Saturation(0));
						break;
					case "Sepia":
						Matrix(bitmap, Sepia);
						break;
					case "Retro":
						Matrix(bitmap, Sepia.Select((x, i) => (x + (i % 5 == 0 ? 1 : 0)) / 2).ToArray());
						Curve(bitmap, x => 0.08 + 0.84 * x);
						break;
					case "Mirror":
						bitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
						break;
				}
			}
			Save(bitmap, destination, format);
			return true;
		}

		private static void Correct(Bitmap bitmap, string name, double steps)
		{
			var amount = steps * 0.05;
			switch (name)
			{
				case "Brightness":
					Curve(bitmap, x => x + amount);
					break;
				case "Contrast":
					Curve(bitmap, x => (x - 0.5) * (1 + amount) + 0.5);
					break;
				case "Saturation":
					Matrix(bitmap, Saturation(Math.Max(0, 1 + amount)));
					break;
				case "Highlight":
					Curve(bitmap, x => x + amount * x * x);
					break;
				case "Shadow":
					Curve(bitmap, x => x + amount * (1 - x) * (1 - x));
					break;
				case "AutoLevels":
					AutoLevels(bitmap);
					break;
				case "Sharpness":
				case "UnsharpMask":
					Sharpen(bitmap, steps * 0.25);
					break;
			}
		}

		private static Bitmap Load(string path, out ImageFormat format)
		{
			using (var image = Image.FromFile(path))
			{
				format = image.RawFormat.Equals(ImageFormat.Png) ? ImageFormat.Png : ImageFormat.Jpeg;
				return new Bitmap(image);
			}
		}

		private static void Save(Bitmap bitmap, string path, ImageFormat format)
		{
			using (bitmap)
			{
				if (format.Equals(ImageFormat.Png))
				{
					bitmap.Save(path, format);
					return;
				}
				var jpeg = ImageCodecInfo.GetImageEncoders().First(x => x.FormatID == ImageFormat.Jpeg.Guid);
				var parameters = new EncoderParameters(1);
				parameters.Param[0] = new EncoderParameter(Encoder.Quality, 95L);
				bitmap.Save(path, jpeg, parameters);
			}
		}

		private static Bitmap Replace(Bitmap old, Bitmap result)
		{
			old.Dispose();
			return result;
		}

		private static int Int(XElement command, string name)
		{
			return (int)double.Parse(command.Attribute(name).Value, CultureInfo.InvariantCulture);
		}

		private static Bitmap Fit(Bitmap bitmap, int width, int height)
		{
			var scale = Math.Min(1, Math.Min(width / (double)bitmap.Width, height / (double)bitmap.Height));
			var result = new Bitmap(Math.Max(1, (int)Math.Round(bitmap.Width * scale)), Math.Max(1, (int)Math.Round(bitmap.Height * scale)), PixelFormat.Format32bppArgb);
			if (bitmap.HorizontalResolution > 0 && bitmap.VerticalResolution > 0)
			{
				result.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
			}
			using (var g = Graphics.FromImage(result))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;
				g.DrawImage(bitmap, 0, 0, result.Width, result.Height);
			}
			return result;
		}

		// The rows of a 3x4 matrix (red, green, blue: times red, green, blue, plus an offset).
		private static double[] Saturation(double s)
		{
			double r = 0.299 * (1 - s), g = 0.587 * (1 - s), b = 0.114 * (1 - s);
			return new[] { r + s, g, b, 0, r, g + s, b, 0, r, g, b + s, 0 };
		}

		private static void Matrix(Bitmap bitmap, double[] m)
		{
			Pixels(bitmap, p =>
			{
				for (int i = 0; i < p.Length; i += 4)
				{
					double b = p[i], g = p[i + 1], r = p[i + 2];
					p[i + 2] = Clamp(m[0] * r + m[1] * g + m[2] * b + m[3] * 255);
					p[i + 1] = Clamp(m[4] * r + m[5] * g + m[6] * b + m[7] * 255);
					p[i] = Clamp(m[8] * r + m[9] * g + m[10] * b + m[11] * 255);
				}
			});
		}

		// The same tone curve (0 to 1) on red, green and blue.
		private static void Curve(Bitmap bitmap, Func<double, double> curve)
		{
			var table = Enumerable.Range(0, 256).Select(x => Clamp(curve(x / 255.0) * 255)).ToArray();
			Pixels(bitmap, p =>
			{
				for (int i = 0; i < p.Length; i++)
				{
					if (i % 4 != 3)
						p[i] = table[p[i]];
				}
			});
		}

		// Each channel stretched from its darkest to its lightest value over the full range.
		private static void AutoLevels(Bitmap bitmap)
		{
			Pixels(bitmap, p =>
			{
				for (int c = 0; c < 3; c++)
				{
					int min = 255, max = 0;
					for (int i = c; i < p.Length; i += 4)
					{
						min = Math.Min(min, p[i]);
						max = Math.Max(max, p[i]);
					}
					if (max > min)
					{
						for (int i = c; i < p.Length; i += 4)
							p[i] = (byte)((p[i] - min) * 255 / (max - min));
					}
				}
			});
		}

		// Unsharp mask over a 3x3 mean: each pixel moved away from its neighbourhood's mean by amount.
		private static void Sharpen(Bitmap bitmap, double amount)
		{
			var width = bitmap.Width;
			Pixels(bitmap, p =>
			{
				var source = (byte[])p.Clone();
				var row = width * 4;
				for (int i = row; i < p.Length - row; i++)
				{
					var x = (i % row) / 4;
					if (i % 4 == 3 || x == 0 || x == width - 1)
						continue;
					var mean = (source[i - row - 4] + source[i - row] + source[i - row + 4] + source[i - 4] + source[i] + source[i + 4] + source[i + row - 4] + source[i + row] + source[i + row + 4]) / 9.0;
					p[i] = Clamp(source[i] + amount * (source[i] - mean));
				}
			});
		}

		// The pixels as bytes in the order blue, green, red, alpha.
		private static void Pixels(Bitmap bitmap, Action<byte[]> work)
		{
			var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			var bytes = new byte[data.Stride * data.Height];
			Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
			work(bytes);
			Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
			bitmap.UnlockBits(data);
		}

		private static byte Clamp(double value)
		{
			return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
		}
	}
}
