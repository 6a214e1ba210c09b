using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Threading;
using Com.Calmelio;
using ValnoRa.Base.Components;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Helpers;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Libraries;
using ValnoRa.Base.Licensing;
using ValnoRa.Base.Licensing.LicenseProviders;
using ValnoRa.Base.Licensing.MachineIdGenerators;
using ValnoRa.Base.Workers;
using Xunit;

namespace Base.Tests
{
	public class BaseTests
	{
		static string NewTempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void JobProcessorAndPipelineRunWhatIsEnqueued()
		{
			var processor = new JobProcessor();
			var done = new ManualResetEvent(false);
			processor.Start();
			processor.Enqueue(new RelayJob(() => false, () => { throw new InvalidOperationException(); }), new RelayJob(() => done.Set()));
			Assert.True(done.WaitOne(5000));
			// A running job that cannot be cancelled makes Stop throw, so the job is let finish.
			Thread.Sleep(200);
			processor.Stop();

			var pipeline = new Pipeline<int>();
			var steps = new List<string>();
			var finished = new CountdownEvent(2);
			pipeline.EnqueueAction(i => { lock (steps) steps.Add("a" + i); });
			pipeline.EnqueueAction(i => { lock (steps) steps.Add("b" + i); finished.Signal(); });
			pipeline.Start();
			pipeline.Enqueue(1, 2);
			Assert.True(finished.Wait(5000));
			pipeline.Stop();
			Assert.True(steps.IndexOf("a1") < steps.IndexOf("b1") && steps.IndexOf("a2") < steps.IndexOf("b2"));
		}

		[Fact]
		public void DirectoryAndFileInfoExWorkOnATree()
		{
			var root = new DirectoryInfoEx(NewTempDir());
			File.WriteAllText(root.GetChildFile("a.txt").FullName, "one");
			var sub = root.GetIncrementalNewChildDirectory("New {0}");
			Assert.Equal("New 1", sub.Name);
			File.WriteAllText(sub.GetChildFile("b.txt").FullName, "two");
			Assert.Equal("a_1.txt", root.GetUniqueChildFile("a.txt").Name);

			var copy = root.Parent.GetChildDirectory(root.Name + "-copy");
			root.CopyTo(copy.FullName);
			Assert.Equal(2, copy.CountFiles(true));
			Assert.True(copy.GetChildFile("a.txt").EqualsByContent(root.GetChildFile("a.txt").FullName));
			Assert.Equal("a.txt", copy.GetExistingOrUniqueChildFile(root.GetChildFile("a.txt")).Name);

			copy.SafeDeleteContent();
			Assert.Equal(0, copy.CountFiles(true));
			copy.SafeDelete();
			root.SafeDelete();
			Assert.False(root.Exists);
		}

		[Fact]
		public void MultiVersionFileDirectoryNumbersVersionsBesideTheOriginal()
		{
			string dir = NewTempDir();
			string source = Path.Combine(NewTempDir(), "photo.jpg");
			File.WriteAllText(source, "v");
			// The unversioned original and another photo whose name begins alike lie in the folder.
			File.WriteAllText(Path.Combine(dir, "photo.jpg"), "original");
			File.WriteAllText(Path.Combine(dir, "photos.jpg"), "other");
			var versions = new MultiVersionFileDirectory(dir);
			Assert.Equal("photo_00000001.jpg", versions.UpdateFile(source, "photo.jpg").Name);
			Assert.Equal("photo_00000002.jpg", versions.UpdateFile(source, "photo.jpg").Name);
		}

		[Fact]
		public void TruncatedFileNameKeepsTheDotsOfTheName()
		{
			Assert.Equal("IMG.2020.jpg", PathUtils.GetTruncatedFileName("IMG.2020.jpg", 80));
			Assert.Equal("IMG.2.jpg", PathUtils.GetTruncatedFileName("IMG.2020.jpg", 5));
		}

		[Fact]
		public void PsdUserPhotoDetailsMeasureTheOpaqueArea()
		{
			string path = Path.Combine(NewTempDir(), "photo.png");
			using (var bitmap = new Bitmap(100, 80, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				using (var g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.Transparent);
					g.FillRectangle(Brushes.Red, 20, 10, 50, 40);
				}
				bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
			}
			var details = PsdUserPhotoDetailsCalculator.GetPsdUserPhotoDetails(path);
			Assert.InRange(details.Width, 48, 50);
			Assert.InRange(details.Height, 38, 40);
			Assert.Equal(0, details.Angle, 1);
		}

		class FixedMachineIdGenerator : MachineIdGenerator
		{
			protected override string GenerateMachineIdInternal()
			{
				return "machine";
			}
		}

		[Fact]
		public void LicenseManagerRefusesAWrongCode()
		{
			var manager = new ValnoRa.Base.Licensing.LicenseManager("APP");
			Assert.Throws<InvalidOperationException>(() => { manager.GetFeature("Feature", 0); });
			manager.MachineIdGenerators.Clear();
			manager.MachineIdGenerators.Add(new FixedMachineIdGenerator());
			manager.LicenseProviders.Add(new DefaultCodeLicenseProvider("0123456789ABCDEF"));
			manager.LicenseProviders.Add(new DefaultCodeLicenseProvider("short"));
			Assert.False(manager.VerifyActivation());
			Assert.Equal(7, manager.GetFeature("Feature", 7));
			Assert.Equal(24, manager.GetComputerCode().Length);
		}

		class Settings : PropsSettingsBase
		{
			public Props Props;
			public override Props GetProps() { return Props; }
			public int Copies { get; set; }
			[DefaultValue("none")]
			public string Printer { get; set; }
		}

		class Args : CommandLineArgsBase
		{
			public Args(string[] args) : base(args) { }
			public string Source { get; set; }
			public int Count { get; set; }
			public bool Silent { get; set; }
			[DefaultValue(9)]
			public int Missing { get; set; }
		}

		[Fact]
		public void PropsRoundTripAndCommandLineParsing()
		{
			string file = Path.Combine(NewTempDir(), "settings.xml");
			var props = new Props();
			props.SetProperty("Copies", 3);
			props.SetProperty("Other", "Copies", 5);
			props.Save(file);
			var settings = new Settings { Props = new Props(file) };
			settings.Reload();
			Assert.Equal(3, settings.Copies);
			Assert.Equal("none", settings.Printer);
			Assert.Equal(5, settings.Props.GetProperty("Other", "Copies", 0));

			var args = new Args(new[] { "/Source", "C:\\Photos", "/COUNT", "4", "/silent" });
			Assert.Equal("c:\\photos", args.Source);
			Assert.Equal(4, args.Count);
			Assert.True(args.Silent);
			Assert.Equal(9, args.Missing);
		}

		[Fact]
		public void LocalFilePageIsServedWithItsParameters()
		{
			string page = Path.Combine(NewTempDir(), "page.htm");
			File.WriteAllText(page, "<p>Hello NAME</p>");
			int port = 38000 + new Random().Next(1000);
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				listener.Start();
				listener.BeginGetContext(ar => new WebSiteLocalFilePageProducer(page, new Dictionary<string, string> { { "NAME", "World" } }).Produce(listener.EndGetContext(ar).Response), null);
				using (var client = new WebClient())
				{
					Assert.Equal("<p>Hello World</p>", client.DownloadString("http://127.0.0.1:" + port + "/page.htm"));
					Assert.Equal("text/html", client.ResponseHeaders[HttpResponseHeader.ContentType]);
				}
			}
		}

		[Fact]
		public void DefaultUpdaterDownloadsANewerVersionWhoseHashMatches()
		{
			string dir = NewTempDir();
			string package = Path.Combine(dir, "package.bin");
			File.WriteAllBytes(package, new byte[] { 1, 2, 3 });
			string remote = Path.Combine(dir, "remote.xml");
			File.WriteAllText(remote, "<VersionInfo><LastVersion>2.0</LastVersion><LastVersionCheck>" + FileUtils.Hash(package)
				+ "</LastVersionCheck><LastVersionUrl>" + new Uri(package).AbsoluteUri + "</LastVersionUrl></VersionInfo>");
			string destination = Path.Combine(dir, "Update.exe");

			var updater = new DefaultUpdater(new Version(1, 0), new Uri(remote).AbsoluteUri, Path.Combine(dir, "work"), destination, TimeSpan.Zero, TimeSpan.FromHours(1));
			updater.Start();
			for (int i = 0; i < 100 && !File.Exists(destination); i++) Thread.Sleep(100);
			updater.Stop();
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(destination));
			Assert.True(File.Exists(Path.Combine(dir, "work", "DownloadedVersion.xml")));
		}

		[Fact]
		public void DpofOrderIsRead()
		{
			string file = Path.Combine(NewTempDir(), "AUTOPRINT.MRK");
			File.WriteAllLines(file, new[]
			{
				"[HDR]", "GEN REV = 01.10", "GEN DTM = 2006:11:18:12:34:56", "USR NAM = \"Mario\"", "PRT PCH = \"CH1\"",
				"[JOB]", "PRT PID = 001", "PRT QTY = 002", "<IMG SRC = \"../DCIM/100CANON/IMG_0001.JPG\">",
				"[JOB]", "PRT PID = 002", "PRT QTY = 001", "<IMG SRC = \"../DCIM/100CANON/IMG_0002.JPG\">",
				"[JOB]", "PRT PID = 003", "PRT QTY = 001", "<IMG SRC = \"IMG_0003.JPG\">"
			});
			var order = new DPOFOrderReader().Parse(file);
			Assert.Equal(new DateTime(2006, 11, 18, 12, 34, 56), order.Date);
			Assert.Equal("Mario", order.Name);
			Assert.Equal("CH1", order.Channel);
			Assert.Equal(new[] { "IMG_0001.JPG:2", "IMG_0002.JPG:1", "IMG_0003.JPG:1" }, order.Jobs.Select(j => j.ImageSource + ":" + j.Quantity));
		}

		[Fact]
		public void GadgetCatalogueIsParsedAndSaved()
		{
			string box = "[rect(0, 0, 10, 10), rect(0, 0, 10.5, 10), \"C\", \"C\", \"fill\", 1]";
			string line = "[#categoria: \"Mugs\", #nome: \"Mug\", #label: \"Mug\", #min: 1, #prezzo: 9.90, #foto: 1, #pagine: 1, #buchiFissi: 0, "
				+ "#areaStampa: [#o: [rect(0, 0, 10, 10), rect(0, 0, 10.5, 10)], #v: [rect(0, 0, 10, 10), rect(0, 0, 10.5, 10)]], "
				+ "#boxInfoO: [" + box + "], #boxInfoV: [" + box + "], #dpi: 300, #colori: [\"white\"], #taglie: [], #grafiche: [\"g1\"], "
				+ "#prezziGrafiche: [1.50], #effetti: [], #carte: [\"matte\"], #prezziCarte: [2.00], #usaSfondo: 0, #monta: 1]";
			string dir = NewTempDir();
			File.WriteAllLines(Path.Combine(dir, "gadget.ini"), new[] { "; catalogue", line });
			var gadgets = new GadgetList(Path.Combine(dir, "gadget.ini"));
			var mug = gadgets["Mug"];
			Assert.Equal(9.90m, mug.Prezzo);
			Assert.Equal(300, mug.DPI);
			Assert.Equal(new[] { "matte" }, mug.Carte);
			Assert.Equal(10, mug.BoxInfoO[0].RealRect.Width);
			// Saved under a culture with a comma decimal separator, the line still loads again.
			var culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
				gadgets.Save(Path.Combine(dir, "saved.ini"));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			var saved = new GadgetList(Path.Combine(dir, "saved.ini"))["Mug"];
			Assert.Equal(mug.ToString(), saved.ToString());
			Assert.Equal(10.5f, saved.BoxInfoO[0].AntRect.Width);
			Assert.Equal(10.5f, saved.AreaStampaOA.Width);
			Assert.Equal(10.5f, saved.AreaStampaVA.Width);
		}

		[Fact]
		public void StoredListKeepsAStoredFileItCouldNotRead()
		{
			string path = Path.Combine(NewTempDir(), "list.xml");
			File.WriteAllText(path, "<ArrayOfString><string>kept</string>");
			var list = new ValnoRa.Base.Collections.StoredList<string>(path);
			list.Add("new");
			list.Save();
			Assert.Equal("<ArrayOfString><string>kept</string>", File.ReadAllText(path + ".bak"));
			Assert.Equal(new[] { "new" }, new ValnoRa.Base.Collections.StoredList<string>(path));
		}

		[Fact]
		public void ClientPipeExchangesLinesWithAServer()
		{
			string name = "BaseTests" + Guid.NewGuid().ToString("N");
			using (var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
			{
				var connected = server.BeginWaitForConnection(null, null);
				var client = new ClientPipe(".", name);
				var received = new BlockingCollection<object>();
				client.ReadDataEvent += (sender, e) => received.Add(e.Data);
				client.Start();
				server.EndWaitForConnection(connected);
				var writer = new StreamWriter(server) { AutoFlush = true };
				writer.WriteLine("<Data>Init</Data>");
				object data;
				Assert.True(received.TryTake(out data, 5000));
				Assert.Equal("<Data>Init</Data>", data);
				client.SendData("<Data>Ok</Data>");
				Assert.Equal("<Data>Ok</Data>", new StreamReader(server).ReadLine());
				client.Stop();
			}
		}

		[Fact]
		public void DecryptGivesBackTextWhoseBytesHold0xFF()
		{
			// U+00FF is the bytes FF 00 in UTF-16.
			Assert.Equal("\u00ffkiosk", ValnoRa.Base.StringUtils.Decrypt(ValnoRa.Base.StringUtils.Encrypt("\u00ffkiosk")));
		}
	}
}
