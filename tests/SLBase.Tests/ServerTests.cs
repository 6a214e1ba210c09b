using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using ValnoRa.DiLand.SL.ServerInterface;
using Xunit;

namespace SLBase.Tests
{
	// Server's helper address is fixed in the code (http://127.0.0.1:1500, no setting offers another),
	// so the answering helper listens on that loopback port.
	public class ServerTests
	{
		class Helper : IDisposable
		{
			private readonly HttpListener listener = new HttpListener();
			public readonly List<string> Requests = new List<string>();

			// answer gives the reply body for a request path, or null for an HTTP 500.
			public Helper(Func<string, string> answer)
			{
				listener.Prefixes.Add("http://127.0.0.1:1500/");
				listener.Start();
				new Thread(() =>
				{
					while (true)
					{
						HttpListenerContext c;
						try { c = listener.GetContext(); } catch (Exception) { return; }
						var body = new StreamReader(c.Request.InputStream).ReadToEnd();
						lock (Requests) Requests.Add(c.Request.HttpMethod + " " + c.Request.RawUrl + " " + body);
						var reply = answer(c.Request.Url.AbsolutePath);
						c.Response.StatusCode = reply == null ? 500 : 200;
						var bytes = Encoding.UTF8.GetBytes(reply ?? "failed");
						c.Response.OutputStream.Write(bytes, 0, bytes.Length);
						c.Response.Close();
					}
				}) { IsBackground = true }.Start();
			}

			public void Dispose()
			{
				listener.Close();
			}
		}

		// Server blocks until WebClient's completion runs; off the test's synchronization context it runs on the pool.
		static T Call<T>(Func<T> call)
		{
			return System.Threading.Tasks.Task.Run(call).Result;
		}

		[Fact]
		public void PrintersAreReadAndJobsSentForPrint()
		{
			var answers = new Dictionary<string, string>
			{
				{ "/getprinters", "[{\"id\":\"RX1-1542\",\"model\":\"RX1HS\",\"remaining_prints\":439,\"serial_number\":\"SN9\",\"state\":1,\"available_media\":[\"8x5\",\"8x4\"],\"installed_media\":\"8x5\"}]" },
				{ "/print", "[\"J1\"]" },
			};
			using (var helper = new Helper(path => answers[path]))
			{
				var server = new Server();
				var printer = Call(() => server.GetPrinters()).Single();
				Assert.Equal(new object[] { "RX1-1542", "SN9", 439, PrinterStatus.Printing, "8x5" }, new object[] { printer.Id, printer.Serial, printer.RemainingPrints, printer.Status, printer.InstalledMedia.Id });
				Assert.True(printer.SupportsMediaSize("8x4"));

				var job = new Job { Id = "J1", ProductId = "P1", Printer = printer, Media = printer.AvailableMedia[1], Paper = PaperType.Matte, ImagePath = @"C:\o\1.jpg" };
				Assert.Equal(new[] { "J1" }, Call(() => server.StartPrint(new[] { job })).ToArray());

				var sent = helper.Requests[1];
				Assert.StartsWith("POST /print ", sent);
				var item = JObject.Parse(sent.Substring("POST /print ".Length))["data"][0];
				Assert.Equal("P1|SN9|8x4|2|2|1|" + @"C:\o\1.jpg", string.Join("|", item["product_id"], item["printer_serial_number"], item["media"], item["overcoat"], item["layout"], item["front"], item["path"]));
			}
		}

		[Fact]
		public void RepliesAreReadByTheirRulesAndFailuresGiveEmptyResults()
		{
			var answers = new Dictionary<string, string>
			{
				{ "/applyimagecommands", "ok" },
				{ "/getsettings", "{\"basepath\":\"C:\\\\K\",\"installedfonts\":[\"Arial\"]}" },
				{ "/getlicensing", "{\"ids\":[\"U1\"],\"roots\":[\"E:\\\\\"]}" },
			};
			using (var helper = new Helper(path => answers[path]))
			{
				var server = new Server();
				Assert.True(Call(() => server.ApplyImageCommands("crop", "a.jpg", "b.jpg")));
				Assert.Equal("POST /applyimagecommands?p1=a.jpg&p2=b.jpg crop\r\n", helper.Requests[0]);
				Assert.True(Call(() => server.ApplyImageCommands("crop", "a&b.jpg", "#2.jpg")));
				Assert.Equal("POST /applyimagecommands?p1=a%26b.jpg&p2=%232.jpg crop\r\n", helper.Requests[1]);

				var settings = Call(() => server.GetSettings());
				Assert.Equal(new[] { @"C:\K", "", "Arial" }, new[] { settings.AppBasePath, settings.UniqueMachineId, settings.InstalledFonts.Single() });

				var licensing = Call(() => server.GetLicensingInfo());
				Assert.Equal(new[] { "U1", @"E:\" }, licensing.ConnectedUsbDevicesId.Concat(licensing.ConnectedDevicesRootPath));
			}
			using (new Helper(path => null))
			{
				var server = new Server();
				Assert.False(Call(() => server.ApplyImageCommands("crop", "a.jpg", "b.jpg")));
				Assert.Empty(Call(() => server.GetPrinters()));
				Assert.Null(Call(() => server.GetSettings()).AppBasePath);
				Assert.False(Call(() => server.CompressFolder("in", "out")));
			}
		}
	}
}
