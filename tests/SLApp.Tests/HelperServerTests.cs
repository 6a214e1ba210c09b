using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ValnoRa.DiLand.SL.ServerInterface;
using ValnoRa.DiLand.SL.SilverlightApp;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using Xunit;

namespace SLApp.Tests
{
	// The helper replacement (stubs/PhotoBookHelper) answers 042's Server at the loopback address
	// the client fixes (127.0.0.1:1500); SLBase.Tests, which listens there too, runs in another project.
	[Collection("Repository")]
	public class HelperServerTests
	{
		// OrderPrinter and the product step give a product the printer whose paper SupportsMediaSize its
		// media: prints 6x4 (product 2), 6x8 (8) and 8x6D (22, less its D). The helper lists the printers of
		// CUPS, here a CUPS server on this machine with two printers, LabA of 4x6 in paper and LabB (the
		// default) of 6x8 (libcups reads a localhost server's PPD from $CUPS_SERVERROOT/ppd); each call
		// answers each printer's own papers and installed one.
		[Fact]
		public void EachPrinterServesTheProductsOfItsOwnPapersOnEveryCall()
		{
			var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SLApp.Tests-" + Guid.NewGuid().ToString("N"), "ppd")).Parent.FullName;
			File.WriteAllText(Path.Combine(root, "ppd", "LabA.ppd"), "*PPD-Adobe: \"4.3\"\n*DefaultPageSize: w288h432\n*PaperDimension w288h432: \"288 432\"\n");
			File.WriteAllText(Path.Combine(root, "ppd", "LabB.ppd"), "*PPD-Adobe: \"4.3\"\n*DefaultPageSize: w432h576\n*PaperDimension w432h576: \"432 576\"\n");
			Environment.SetEnvironmentVariable("CUPS_SERVERROOT", root);
			Environment.SetEnvironmentVariable("CUPS_SERVER", "localhost:1631");
			var cups = new HttpListener();
			cups.Prefixes.Add("http://localhost:1631/");
			cups.Start();
			// Every IPP request is answered, each on its own connection: status OK, one printer group
			// (printer-name) for each printer, only LabB's to CUPS-Get-Default (operation 0x4001).
			Func<string[], byte[]> reply = names => Encoding.ASCII.GetBytes("\x02\0\0\0\0\0\0\x01" + string.Concat(names.Select(x => "\x04\x42\0\x0cprinter-name\0\x04" + x)) + "\x03");
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						var c = cups.GetContext();
						var operation = new byte[4];
						c.Request.InputStream.Read(operation, 0, 4);
						var bytes = reply(operation[3] == 1 ? new[] { "LabB" } : new[] { "LabA", "LabB" });
						c.Response.KeepAlive = false;
						using (c.Response) c.Response.OutputStream.Write(bytes, 0, bytes.Length);
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
			var helper = new Thread(() => PhotoBookHelper.Program.Main()) { IsBackground = true };
			helper.Start();
			var server = new Server();
			var printers = new List<Printer>();
			for (int i = 0; i < 50 && printers.Count == 0; i++, Thread.Sleep(100))
				printers = Task.Run(() => server.GetPrinters()).Result;
			var calls = new[] { printers, Task.Run(() => server.GetPrinters()).Result };
			Task.Run(() => server.Quit()).Wait();
			cups.Close();
			Directory.Delete(root, true);

			foreach (var call in calls)
			{
				Assert.Equal(new[] { "LabA", "LabB", "LabB" }, new[] { "6x4", "6x8", "8x6" }.Select(x => call.Single(p => p.SupportsMediaSize(x)).Id));
				Assert.Equal(new[] { "6x4", "8x6" }, call.OrderBy(p => p.Id).Select(p => p.InstalledMedia.Id));
			}
			Assert.True(helper.Join(5000));
		}

		// The photo editor's filter dialog (ChangeFilterProcessView) lists the filters of the repository
		// that the start-up makes in the helper's base folder (its BasePath beside it, as in this output).
		[Fact]
		public void TheFilterDialogListsTheShippedFilters()
		{
			DiLandRepository.Current = new DiLandRepository(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhotoBookPLUS"));

			Assert.Equal(new[] { "1 Black and white", "2 Sepia", "3 Vivid" }, new FilterManager().GetImageFilters().Select(x => x.Id + " " + x.Name));
		}
	}
}
