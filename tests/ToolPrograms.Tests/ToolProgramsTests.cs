using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace ToolPrograms.Tests
{
	public class ToolProgramsTests
	{
		// Runs a program's Main with the given lines as its standard input and returns what it writes.
		static string[] Run(Action main, params string[] input)
		{
			var stdin = Console.In;
			var stdout = Console.Out;
			var output = new StringWriter();
			try
			{
				Console.SetIn(new StringReader(string.Join("\n", input) + "\n"));
				Console.SetOut(output);
				main();
			}
			finally
			{
				Console.SetIn(stdin);
				Console.SetOut(stdout);
			}
			return output.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
		}

		[Fact]
		public void NeurotecToolsAnswersTheLicenceRefusalUntilExit()
		{
			var replies = Run(() => ValnoRa.ZenmeNix.NeurotecTools.Program.Main(new string[0]),
				"<Cmd Command=\"VerifyLicense\" />",
				"<Cmd Command=\"Exit\" />",
				"<Cmd Command=\"VerifyLicense\" />");
			Assert.Equal(new[] { "<Data Licensed=\"false\" />" }, replies);
		}

		[Fact]
		public void FargoToolsAnswersItsErrorAndNothingForAnUnknownCommand()
		{
			// A print without its image paths fails in the tool, before any printer is asked.
			Assert.StartsWith("<Data Exception=\"System.Collections.Generic.KeyNotFoundException",
				Run(() => ValnoRa.Base.FargoNetAPITools.Program.Main(new string[0]), "<Cmd Command=\"Print\" PrinterName=\"Card\" />").Single());
			Assert.Equal(new[] { "<Data />" }, Run(() => ValnoRa.Base.FargoNetAPITools.Program.Main(new string[0]), "<Cmd Command=\"Status\" />"));
		}

		[Fact]
		public void FargoToolsTakesAPrintWithoutARearImageToThePrinter()
		{
			// A one-sided job has no RearImagePath; it gets as far as opening the printer.
			Assert.StartsWith("<Data Exception=\"System.InvalidOperationException: No Fargo printer named 'Card'",
				Run(() => ValnoRa.Base.FargoNetAPITools.Program.Main(new string[0]), "<Cmd Command=\"Print\" PrinterName=\"Card\" FrontImagePath=\"front.png\" />").Single());
		}

		[Fact]
		public void HeadTopAndBackgroundUniformityAreFoundByColourDelta()
		{
			// A light grey background with a dark head from row 20, and a slightly bluer right half.
			using (var bmp = new Bitmap(60, 60, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
			{
				using (var g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.FromArgb(240, 240, 240));
					g.FillRectangle(new SolidBrush(Color.FromArgb(240, 240, 255)), 30, 0, 30, 60);
					g.FillRectangle(Brushes.SaddleBrown, 25, 20, 10, 40);
				}
				var area = new Rectangle(0, 0, 60, 60);
				Assert.Equal(20, ValnoRa.ZenmeNix.BioTools.FacePositionCalculator.GetDistanceFromTopToHead(bmp, area, 24, 5, new Rectangle(0, 0, 20, 20)));
				Assert.Equal(int.MinValue, ValnoRa.ZenmeNix.BioTools.FacePositionCalculator.GetDistanceFromTopToHead(bmp, new Rectangle(0, 0, 20, 60), 24, 5));
				Assert.InRange(ValnoRa.ZenmeNix.BioTools.BackgroundUniformityCalculator.GetBackgroundUniformity(bmp, new Rectangle(0, 0, 60, 18), Color.FromArgb(240, 240, 240), 20), 5, 15);
				Assert.Equal(0, ValnoRa.ZenmeNix.BioTools.BackgroundUniformityCalculator.GetBackgroundUniformity(bmp, new Rectangle(0, 0, 60, 18), Color.Red, 5));
			}
		}

		[Fact]
		public void AdminToolsCopiesToExpandedFoldersAndIgnoresAnUnknownCommand()
		{
			// Switch values arrive lowercased, so the paths are kept lowercase. Mono expands {win}
			// and {sys} to nothing, so here they lead absolute temp paths.
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "src.txt"), "new");
			File.WriteAllText(Path.Combine(dir, "dst.txt"), "old");
			string result = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValnoRa.DiLand.AdminTools.txt");
			var main = System.Reflection.Assembly.Load("ValnoRa.DiLand.AdminTools").GetType("ValnoRa.DiLand.AdminTools.Program")
				.GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

			File.WriteAllText(result, "stale");
			main.Invoke(null, new object[] { new[] { "/Command", "CopyTo", "/Source", "{win}" + Path.Combine(dir, "src.txt"), "/Destination", "{sys}" + Path.Combine(dir, "dst.txt") } });
			Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "dst.txt")));
			Assert.Equal("", File.ReadAllText(result));

			File.WriteAllText(result, "stale");
			main.Invoke(null, new object[] { new[] { "/Command", "NoSuchCommand" } });
			Assert.Equal("", File.ReadAllText(result));
			Directory.Delete(dir, true);
		}
	}
}
