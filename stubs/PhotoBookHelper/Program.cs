// Replacement of PhotoBook PLUS's local helper program (a separate program that is not to be had): the
// HTTP server at http://127.0.0.1:1500 that 042's Server calls. It answers the calls the program makes, in the
// form Server parses, doing the work on this machine: the settings from this program's config file,
// the installed printers and the print through System.Drawing.Printing (under Mono, the papers from
// CUPS), the image commands (ImageCommands.cs), the folder dialog, the removable drives, a zip of a folder. The
// licensing call answers the USB storage devices really connected. /quit ends the program.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace PhotoBookHelper
{
	public static class Program
	{
		private static readonly JavaScriptSerializer json = new JavaScriptSerializer();

		// The folder dialog's answer: empty while none is open or chosen, "null" when it was cancelled.
		private static volatile string selectedFolder = string.Empty;

		public static void Main()
		{
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:1500/");
			listener.Start();
			Console.WriteLine("PhotoBook PLUS helper listening at http://127.0.0.1:1500/");
			var quit = false;
			while (!quit)
			{
				var context = listener.GetContext();
				var path = context.Request.Url.AbsolutePath;
				var query = ReadQuery(context.Request.RawUrl);
				var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd().Trim();
				string reply;
				try
				{
					reply = Answer(path, query, body);
					context.Response.StatusCode = reply == null ? 404 : 200;
				}
				catch (Exception ex)
				{
					Console.WriteLine(path + ": " + ex.Message);
					reply = ex.Message;
					context.Response.StatusCode = 500;
				}
				var bytes = Encoding.UTF8.GetBytes(reply ?? string.Empty);
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
				quit = path == "/quit";
			}
			listener.Close();
		}

		// Server writes paths into the query URL-encoded ('+' is a plus, not a space).
		private static Dictionary<string, string> ReadQuery(string rawUrl)
		{
			var query = new Dictionary<string, string>();
			var start = rawUrl.IndexOf('?');
			if (start >= 0)
			{
				foreach (var pair in rawUrl.Substring(start + 1).Split('&'))
				{
					var parts = pair.Split(new[] { '=' }, 2);
					query[parts[0]] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
				}
			}
			return query;
		}

		private static string Answer(string path, Dictionary<string, string> q, string body)
		{
			switch (path)
			{
				case "/getsettings":
					return GetSettings();
				case "/getprinters":
					return json.Serialize(GetPrinters());
				case "/print":
					return json.Serialize(Print(body));
				case "/applyimagecommands":
					return ImageCommands.Apply(body, q["p1"], q["p2"]) ? "ok" : "error";
				case "/getimagesize":
					using (var image = Image.FromFile(q["path"]))
					{
						return json.Serialize(new { w = image.Width, h = image.Height });
					}
				case "/beginfolderselection":
					BeginFolderSelection(q["initial"]);
					return "ok";
				case "/getselectedfolder":
					return selectedFolder;
				case "/getusbroots":
					return json.Serialize(GetUsbRoots());
				case "/compressfolder":
					return CompressFolder(q["in"], q["out"]) ? "true" : "false";
				case "/getlicensing":
					return json.Serialize(new { ids = GetUsbStorageSerials(), roots = GetUsbRoots() });
				case "/quit":
					return "ok";
				default:
					return null;
			}
		}

		private static string GetSettings()
		{
			var exe = typeof(Program).Assembly.Location;
			var basePath = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings["BasePath"].Value;
			var fonts = new InstalledFontCollection().Families.Select(x => x.Name).Distinct().ToList();
			return json.Serialize(new
			{
				basepath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(exe), basePath)),
				machineid = Environment.MachineName,
				installedfonts = fonts
			});
		}

		// Each installed printer under its name (id, model and serial number); its papers in inches as
		// "<long side>x<short side>" and "<short side>x<long side>", as the products name their media
		// either way round. The spooler tells no remaining prints.
		private static List<object> GetPrinters()
		{
			var printers = new List<object>();
			foreach (string name in PrinterSettings.InstalledPrinters)
			{
				var settings = new PrinterSettings { PrinterName = name };
				var papers = GetPapers(settings, out var installed);
				printers.Add(new Dictionary<string, object>
				{
					{ "id", name },
					{ "model", name },
					{ "serial_number", name },
					{ "state", settings.IsValid ? 0 : 2 },
					{ "remaining_prints", 0 },
					{ "available_media", papers.Select(MediaName).SelectMany(x => new[] { x, string.Join("x", x.Split('x').Reverse()) }).Distinct().ToList() },
					{ "installed_media", MediaName(installed) },
				});
			}
			return printers;
		}

		// A printer's papers and its installed (default) one. Under Mono, a new PrinterSettings shares the
		// paper list kept for the default printer, and naming a printer not read yet refills that list (so
		// one printer answers another's papers); its default page is A4 unless the default paper has a
		// standard name. There both come from the printer's PPD through CUPS (*PaperDimension in points,
		// *DefaultPageSize); a queue without a PPD keeps the printer settings' answer.
		private static List<PaperSize> GetPapers(PrinterSettings settings, out PaperSize installed)
		{
			var ppdFile = Environment.OSVersion.Platform == PlatformID.Win32NT ? null : Marshal.PtrToStringAnsi(cupsGetPPD(settings.PrinterName));
			if (ppdFile == null)
			{
				installed = settings.DefaultPageSettings.PaperSize;
				return settings.PaperSizes.Cast<PaperSize>().ToList();
			}
			var ppd = File.ReadAllLines(ppdFile);
			var papers = ppd.Where(x => x.StartsWith("*PaperDimension ")).Select(x => x.Substring(16).Split('"')).Select(x =>
			{
				var points = x[1].Split(' ').Select(y => (int)(double.Parse(y, CultureInfo.InvariantCulture) * 100 / 72)).ToArray();
				return new PaperSize(x[0].Split('/', ':')[0], points[0], points[1]);
			}).ToList();
			var installedName = ppd.First(x => x.StartsWith("*DefaultPageSize:")).Substring(17).Trim();
			installed = papers.First(x => x.PaperName == installedName);
			return papers;
		}

		[DllImport("libcups")]
		private static extern IntPtr cupsGetPPD(string printer);

		private static string MediaName(PaperSize size)
		{
			Func<int, string> inches = x => (Math.Round(x / 100.0 * 2) / 2).ToString(CultureInfo.InvariantCulture);
			return string.Format("{0}x{1}", inches(Math.Max(size.Width, size.Height)), inches(Math.Min(size.Width, size.Height)));
		}

		// Prints each job's image as one page on the printer named by its serial number, on the paper
		// of its media, filling the page (layout 2, cropped) or fitting it (layout 1). Answers the ids
		// of the jobs printed. The colour profile and the overcoat are the printer driver's to apply.
		private static List<string> Print(string body)
		{
			var printed = new List<string>();
			var data = (System.Collections.ArrayList)json.Deserialize<Dictionary<string, object>>(body)["data"];
			foreach (Dictionary<string, object> job in data)
			{
				try
				{
					using (var image = Image.FromFile((string)job["path"]))
					using (var document = new PrintDocument())
					{
						document.PrinterSettings.PrinterName = (string)job["printer_serial_number"];
						var paper = GetPapers(document.PrinterSettings, out _).FirstOrDefault(x => MediaName(x) == MediaName((string)job["media"]));
						if (paper != null)
						{
							document.DefaultPageSettings.PaperSize = paper;
						}
						document.DefaultPageSettings.Landscape = image.Width > image.Height;
						var crop = Convert.ToInt32(job["layout"]) == 2;
						document.PrintPage += (s, e) =>
						{
							var page = e.PageBounds;
							var scale = crop ? Math.Max(page.Width / (double)image.Width, page.Height / (double)image.Height)
								: Math.Min(page.Width / (double)image.Width, page.Height / (double)image.Height);
							var w = (int)(image.Width * scale);
							var h = (int)(image.Height * scale);
							e.Graphics.DrawImage(image, (page.Width - w) / 2, (page.Height - h) / 2, w, h);
						};
						document.Print();
					}
					printed.Add((string)job["id"]);
				}
				catch (Exception ex)
				{
					Console.WriteLine("print " + job["id"] + ": " + ex.Message);
				}
			}
			return printed;
		}

		// A media id such as "8x6" in the form MediaName gives a paper size.
		private static string MediaName(string media)
		{
			var sides = media.Split('x').Select(x => (int)(double.Parse(x, CultureInfo.InvariantCulture) * 100)).ToArray();
			return MediaName(new PaperSize(media, sides[0], sides[1]));
		}

		private static void BeginFolderSelection(string initial)
		{
			selectedFolder = string.Empty;
			var thread = new Thread(() =>
			{
				using (var dialog = new FolderBrowserDialog { SelectedPath = initial })
				{
					selectedFolder = dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : "null";
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
		}

		private static List<string> GetUsbRoots()
		{
			return DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Removable && x.IsReady).Select(x => x.RootDirectory.FullName).ToList();
		}

		// The serial numbers of the USB storage devices connected: through WMI on Windows, through
		// sysfs (a USB device with a mass-storage interface, class 08) elsewhere.
		private static List<string> GetUsbStorageSerials()
		{
			var serials = new List<string>();
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				using (var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
				{
					foreach (var drive in searcher.Get())
					{
						serials.Add(((string)drive["SerialNumber"] ?? string.Empty).Trim());
					}
				}
			}
			else if (Directory.Exists("/sys/bus/usb/devices"))
			{
				foreach (var device in Directory.GetDirectories("/sys/bus/usb/devices"))
				{
					var serial = Path.Combine(device, "serial");
					if (File.Exists(serial) && Directory.GetDirectories(device).Any(x => File.Exists(Path.Combine(x, "bInterfaceClass")) && File.ReadAllText(Path.Combine(x, "bInterfaceClass")).Trim() == "08"))
					{
						serials.Add(File.ReadAllText(serial).Trim());
					}
				}
			}
			return serials.Where(x => x.Length > 0).Distinct().ToList();
		}

		// The folder is zipped as "<folder name>.zip" into the output folder, replacing one there.
		private static bool CompressFolder(string input, string output)
		{
			var zip = Path.Combine(output, new DirectoryInfo(input).Name + ".zip");
			if (File.Exists(zip))
			{
				File.Delete(zip);
			}
			ZipFile.CreateFromDirectory(input, zip);
			return true;
		}
	}
}
