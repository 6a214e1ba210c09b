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
		public void GraphicsMillToolsWritesPngUprightWithNoOrientationNorMetadata()
		{
			string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string input = Path.Combine(dir, "in.jpg"), output = Path.Combine(dir, "out.png"), job = Path.Combine(dir, "job.xml");
			// A photo taken turned: 400x300 pixels, to be shown rotated 90 degrees clockwise.
			using (var image = new MagickImage(MagickColors.Red, 400, 300))
			{
				var exif = new ExifProfile();
				exif.SetValue(ExifTag.Orientation, (ushort)6);
				exif.SetValue(ExifTag.Make, "TestCam");
				image.SetProfile(exif);
				// ImageMagick writes the image's own orientation over the EXIF one.
				image.Orientation = Orientation.RightTop;
				image.Write(input, MagickFormat.Jpeg);
			}
			File.WriteAllText(job, $"<Job Input=\"{input}\" Output=\"{output}\" Width=\"150\" Height=\"200\" />");
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValnoRa.GraphicsMillTools.exe");
			using (var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" \"{job}\"") { UseShellExecute = false }))
				process.WaitForExit();

			using (var image = new MagickImage(output))
			{
				Assert.Equal(new object[] { 150u, 200u, Orientation.Undefined, null }, new object[] { image.Width, image.Height, image.Orientation, image.GetAttribute("exif:Make") });
			}
		}
	}
}
