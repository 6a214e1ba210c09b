using System;
using System.Diagnostics;
using System.IO;
using ImageMagick;
using Xunit;

namespace ImageTools.Tests
{
	public class GraphicsMillOutputTests
	{
		[Fact]
		public void GraphicsMillToolsWritesPngAndJpegUprightWithTheOrientationReset()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string input = Path.Combine(dir, "in.jpg");
			// A photo taken turned: 400x300 pixels, to be shown rotated 90 degrees clockwise.
			using (var image = new MagickImage(MagickColors.Red, 400, 300))
			{
				var exif = new ExifProfile();
				exif.SetValue(ExifTag.Orientation, (ushort)6);
				exif.SetValue(ExifTag.Make, "TestCam");
				image.SetProfile(exif);
				image.Write(input, MagickFormat.Jpeg);
			}
			foreach (string name in new[] { "out.png", "out.jpg" })
			{
				string output = Path.Combine(dir, name), job = Path.Combine(dir, "job.xml");
				File.WriteAllText(job, $"<Job Input=\"{input}\" Output=\"{output}\" Width=\"150\" Height=\"200\" />");
				string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValnoRa.GraphicsMillTools.exe");
				using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{job}\"") { UseShellExecute = false }))
					process.WaitForExit();

				using (var image = new MagickImage(output))
				{
					Assert.Equal(150u, image.Width);
					Assert.Equal(200u, image.Height);
					var exif = image.GetExifProfile();
					Assert.True(exif == null || exif.GetValue(ExifTag.Orientation).Value == 1);
				}
			}
		}
	}
}
