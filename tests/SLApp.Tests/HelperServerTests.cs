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
		// media: prints 6x8 (product 8) and 8x6D (22, less its D). The helper lists the printers of CUPS,
		// here a CUPS server on this machine whose one printer "P" has a 6x8 in paper (libcups reads a
		// localhost server's PPD from $CUPS_SERVERROOT/ppd).
		[Fact]
		public void APrinterServesTheProductsOfItsPapersSizeNamedEitherWayRound()
		{
			var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SLApp.Tests-" + Guid.NewGuid().ToString("N"), "ppd")).Parent.FullName;
			File.WriteAllText(Path.Combine(root, "ppd", "P.ppd"), "*PPD-Adobe: \"4.3\"\n*PaperDimension w432h576: \"432 576\"\n");
			Environment.SetEnvironmentVariable("CUPS_SERVERROOT", root);
			Environment.SetEnvironmentVariable("CUPS_SERVER", "localhost:1631");
			var cups = new HttpListener();
			cups.Prefixes.Add("http://localhost:1631/");
			cups.Start();
			// Every IPP request is answered: status OK, one printer group with printer-name P.
			var reply = Encoding.ASCII.GetBytes("\x02\0\0\0\0\0\0\x01\x04\x42\0\x0cprinter-name\0\x01P\x03");
			new Thread(() => { try { while (true) using (var c = cups.GetContext().Response) c.OutputStream.Write(reply, 0, reply.Length); } catch (Exception) { } }) { IsBackground = true }.Start();
			var helper = new Thread(() => PhotoBookHelper.Program.Main()) { IsBackground = true };
			helper.Start();
			var server = new Server();
			var printers = new List<Printer>();
			for (int i = 0; i < 50 && printers.Count == 0; i++, Thread.Sleep(100))
				printers = Task.Run(() => server.GetPrinters()).Result;
			Task.Run(() => server.Quit()).Wait();
			cups.Close();
			Directory.Delete(root, true);

			Assert.True(printers.Single().SupportsMediaSize("6x8") && printers[0].SupportsMediaSize("8x6"));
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
