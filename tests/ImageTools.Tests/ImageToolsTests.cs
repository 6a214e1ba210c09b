using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ImageMagick;
using Xunit;

namespace ImageTools.Tests
{
	// Both programs run as processes under mono, from the test's output folder where the build copies them.
	public class ImageToolsTests
	{
		static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		static readonly string Log = Path.Combine(Bin, "ValnoRa.GraphicsMillTools.log");

		static string NewDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		static string Mono(string exe, string args, string input)
		{
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
			using (var process = Process.Start(start))
			{
				process.StandardInput.WriteLine(input);
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		static void GraphicsMill(string dir, string attributes)
		{
			File.Delete(Log);
			File.WriteAllText(Path.Combine(dir, "job.xml"), "<Job " + attributes + " />");
			Mono("ValnoRa.GraphicsMillTools.exe", "\"" + Path.Combine(dir, "job.xml") + "\"", "");
		}

		// Sends one command to the PSD processor and gives back its Exception answer.
		static string Psd(string command, params string[] nameValues)
		{
			var xml = new XElement("Data", new XAttribute("Command", command));
			for (int i = 0; i < nameValues.Length; i += 2)
				xml.Add(new XElement("Parameter", new XAttribute("Name", nameValues[i]), new XAttribute("Value", nameValues[i + 1])));
			var answer = XElement.Parse(Mono("ValnoRa.PsdProcessor.exe", "", xml.ToString(SaveOptions.DisableFormatting)));
			return answer.Elements("Parameter").Single(p => (string)p.Attribute("Name") == "Exception").Attribute("Value").Value;
		}

		// A 400x300 JPEG, red on the left half and blue on the right, with EXIF, IPTC and XMP.
		static string MakeJpeg(string dir)
		{
			string path = Path.Combine(dir, "in.jpg");
			using (var bitmap = new Bitmap(400, 300))
			using (var g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.Red);
				g.FillRectangle(Brushes.Blue, 200, 0, 200, 300);
				bitmap.Save(path, ImageFormat.Jpeg);
			}
			using (var image = new MagickImage(path))
			{
				var exif = new ExifProfile();
				exif.SetValue(ExifTag.Make, "TestCam");
				image.SetProfile(exif);
				var iptc = new IptcProfile();
				iptc.SetValue(IptcTag.Title, "Kiosk");
				image.SetProfile(iptc);
				image.SetProfile(new XmpProfile(Encoding.UTF8.GetBytes("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\"><rdf:Description xmlns:dc=\"http://purl.org/dc/elements/1.1/\" dc:format=\"KioskXmp\"/></rdf:RDF></x:xmpmeta>")));
				image.Write(path);
			}
			return path;
		}

		[Fact]
		public void GraphicsMillToolsResizesRotatesAndSetsResolutionKeepingMetadata()
		{
			string dir = NewDir();
			string input = MakeJpeg(dir), output = Path.Combine(dir, "out.jpg");
			GraphicsMill(dir, $"Input=\"{input}\" Output=\"{output}\" Width=\"150\" Height=\"200\" DpiX=\"300\" DpiY=\"200\"");
			using (var bitmap = new Bitmap(output))
			{
				Assert.Equal(new Size(150, 200), bitmap.Size);
				Assert.Equal(300, bitmap.HorizontalResolution);
				Assert.Equal(200, bitmap.VerticalResolution);
				// Turned by 270 degrees, the blue right half is on top.
				Assert.True(bitmap.GetPixel(75, 20).B > 200 && bitmap.GetPixel(75, 180).R > 200);
			}
			using (var image = new MagickImage(output))
			{
				Assert.Equal("TestCam", image.GetExifProfile().GetValue(ExifTag.Make).Value);
				Assert.Equal("Kiosk", image.GetIptcProfile().GetValue(IptcTag.Title).Value);
				Assert.Contains("KioskXmp", Encoding.UTF8.GetString(image.GetXmpProfile().ToByteArray()));
			}
			Assert.False(File.Exists(Log));
		}

		[Fact]
		public void GraphicsMillToolsRotatesOnlyWhenAskedAndLogsFailures()
		{
			string dir = NewDir();
			string input = MakeJpeg(dir), output = Path.Combine(dir, "out.jpg");
			GraphicsMill(dir, $"Input=\"{input}\" Output=\"{output}\" Width=\"150\" Height=\"200\" AutoRotate=\"false\"");
			using (var bitmap = new Bitmap(output))
				Assert.True(bitmap.GetPixel(20, 100).R > 200 && bitmap.GetPixel(130, 100).B > 200);

			GraphicsMill(dir, $"Input=\"{Path.Combine(dir, "missing.jpg")}\" Output=\"{output}\" Width=\"150\" Height=\"200\"");
			Assert.Contains("missing.jpg", File.ReadAllText(Log));
			GraphicsMill(dir, $"Input=\"{input}\" Output=\"{output}\" Width=\"150\" Height=\"200\" ResizeMode=\"Stretch\"");
			Assert.Contains("Stretch", File.ReadAllText(Log));
		}

		// A 200x100 PSD with two layers, the given names, at (10,20) and (100,5).
		static string MakePsd(string dir, string name1, string name2)
		{
			string path = Path.Combine(dir, "template.psd");
			using (var images = new MagickImageCollection())
			{
				images.Add(new MagickImage(MagickColors.White, 200, 100));
				images.Add(new MagickImage(MagickColors.Red, 50, 40) { Page = new MagickGeometry(10, 20, 50, 40), Label = name1 });
				images.Add(new MagickImage(MagickColors.Blue, 30, 30) { Page = new MagickGeometry(100, 5, 30, 30), Label = name2 });
				images.Write(path, MagickFormat.Psd);
			}
			return path;
		}

		[Fact]
		public void PsdProcessorExtractsLayers()
		{
			string dir = NewDir(), psd = MakePsd(dir, "Red", "Photo"), frames = NewDir(), list = NewDir();
			Assert.Equal("", Psd("Extract", "PathIn", psd, "PathOut", frames, "ExportFrames", "True"));
			var data = XElement.Load(Path.Combine(frames, "Data.xml"));
			Assert.Equal("200", (string)data.Attribute("Width"));
			Assert.Equal(new[] { "Red:10:20:50", "Photo:100:5:30" }, data.Elements("Frame").Select(f => $"{f.Attribute("Name").Value}:{f.Attribute("X").Value}:{f.Attribute("Y").Value}:{f.Attribute("Width").Value}"));
			using (var bitmap = new Bitmap(Path.Combine(frames, "Red.png")))
				Assert.Equal(new Size(50, 40), bitmap.Size);

			// Only the exact text "True" exports the layers.
			Assert.Equal("", Psd("Extract", "PathIn", psd, "PathOut", list, "ExportFrames", "true"));
			Assert.Equal(new[] { "Data.xml" }, Directory.GetFiles(list).Select(Path.GetFileName));
		}

		[Fact]
		public void PsdProcessorRastersPdfPages()
		{
			string dir = NewDir(), pdf = Path.Combine(dir, "doc.pdf"), all = NewDir(), one = NewDir();
			using (var images = new MagickImageCollection())
			{
				images.Add(new MagickImage(MagickColors.Lime, 100, 150));
				images.Add(new MagickImage(MagickColors.Blue, 100, 150));
				images.Write(pdf, MagickFormat.Pdf);
			}
			Assert.Equal("", Psd("ExtractPdf", "PathIn", pdf, "PathOut", all, "Dpi", "144"));
			using (var bitmap = new Bitmap(Path.Combine(all, "0001.jpg")))
			{
				Assert.Equal(new Size(200, 300), bitmap.Size);
				Assert.True(bitmap.GetPixel(100, 150).B > 200);
			}
			Assert.True(File.Exists(Path.Combine(all, "0000.jpg")));

			Assert.Equal("", Psd("ExtractPdf", "PathIn", pdf, "PathOut", one, "Dpi", "144", "PageIndex", "1"));
			Assert.Equal(new[] { "0001.jpg" }, Directory.GetFiles(one).Select(Path.GetFileName));
		}

		[Fact]
		public void PsdProcessorAnswersFailuresAsException()
		{
			string dir = NewDir(), output = NewDir();
			Assert.Contains("missing.psd", Psd("Extract", "PathIn", Path.Combine(dir, "missing.psd"), "PathOut", output, "ExportFrames", "True"));
			Assert.Contains("not found", Psd("ExtractPdf", "PathIn", Path.Combine(dir, "missing.pdf"), "PathOut", output, "Dpi", "72"));

			// A layer whose name leads outside the output folder stops the export before Data.xml.
			Assert.Contains("outside the output folder", Psd("Extract", "PathIn", MakePsd(dir, "Red", "../escaped"), "PathOut", output, "ExportFrames", "True"));
			Assert.False(File.Exists(Path.Combine(dir, "escaped.png")) || File.Exists(Path.Combine(output, "Data.xml")));
		}
	}
}
