using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Org.Mentalis.Files;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.SDSystem.Library;
using Xunit;

namespace SDSystem.Tests
{
	public class SDSystemTests
	{
		// The update and storage services as the SOAP calls reach them, on the port App.config names for the internet check.
		class SoapListener : IDisposable
		{
			public const string Root = "http://127.0.0.1:48417/";
			readonly HttpListener listener = new HttpListener();
			public readonly Dictionary<string, string> Answers = new Dictionary<string, string>();
			public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
			public readonly List<string> Requests = new List<string>();

			public SoapListener()
			{
				// The service URLs come from the proxies' settings: point them here.
				var settings = (SettingsBase)typeof(ProxyManager).Assembly.GetType("ValnoRa.DiLand.WebReferences.Properties.Settings").GetProperty("Default").GetValue(null);
				settings["ValnoRa_DiLand_WebReferences_UpdateServiceProxy_UpdateService"] = Root + "WebServices/UpdateService.asmx";
				settings["ValnoRa_DiLand_WebReferences_StorageServiceProxy_StorageService"] = Root + "WebServices/StorageService.asmx";
				listener.Prefixes.Add(Root);
				listener.Start();
				new Thread(Serve) { IsBackground = true }.Start();
			}

			void Serve()
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); } catch { return; }
					byte[] body = new byte[0];
					string path = context.Request.Url.AbsolutePath;
					if (path.StartsWith("/files/"))
						body = Files[path.Substring(7)];
					else if (path.EndsWith(".asmx"))
					{
						string request = new StreamReader(context.Request.InputStream).ReadToEnd();
						lock (Requests) Requests.Add(request);
						string method = context.Request.Headers["SOAPAction"].Trim('"').Substring("http://tempuri.org/".Length);
						body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
							+ method + "Response xmlns=\"http://tempuri.org/\"><" + method + "Result>" + SecurityElement.Escape(Answers[method]) + "</" + method + "Result></"
							+ method + "Response></soap:Body></soap:Envelope>");
						context.Response.ContentType = "text/xml; charset=utf-8";
					}
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}

			public void Dispose()
			{
				listener.Close();
			}
		}

		static string NewTemp()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		static string HashOf(byte[] bytes)
		{
			string file = Path.Combine(NewTemp(), "f");
			File.WriteAllBytes(file, bytes);
			return FileUtils.Hash(file);
		}

		static void Clean(string program, params string[] hashes)
		{
			SDSystemUtils.GetDirectory("Programs").GetChildDirectory(program).SafeDelete();
			foreach (var hash in hashes)
			{
				File.Delete(SDSystemUtils.GetDirectory("Files").GetChildFile(hash).FullName);
				File.Delete(SDSystemUtils.GetDirectory("Decompressed").GetChildFile(hash).FullName);
			}
		}

		[Fact]
		public void InstallUpdateJobCopiesANewVersionKeepingProtectedAndUnchangedFiles()
		{
			string program = "sdstest" + Guid.NewGuid().ToString("N");
			var decompressed = SDSystemUtils.GetDirectory("Decompressed");
			var hashes = new Dictionary<string, string>();
			foreach (var name in new[] { "info", "app", "keep", "same", "evil" })
			{
				hashes[name] = Guid.NewGuid().ToString("N");
				File.WriteAllText(decompressed.GetChildFile(hashes[name]).FullName, name == "info" ? "[SDS]\nVersion=2.0.0.0\n" : "new " + name);
			}
			try
			{
				var index = SDSystemUtils.GetDirectory("Programs").GetChildDirectory(program);
				new XElement("Index",
					new XElement("File", new XAttribute("Name", "SDS_Info.ini"), new XAttribute("Hash", hashes["info"])),
					new XElement("File", new XAttribute("Name", "keep.cfg"), new XAttribute("Hash", hashes["keep"])),
					new XElement("File", new XAttribute("Name", "same.txt"), new XAttribute("Hash", hashes["same"])),
					new XElement("File", new XAttribute("Name", "../evil.txt"), new XAttribute("Hash", hashes["evil"])),
					new XElement("Directory", new XAttribute("Name", "bin"),
						new XElement("File", new XAttribute("Name", "app.exe"), new XAttribute("Hash", hashes["app"]))))
					.Save(index.GetChildFile("SDS_Index.xml").FullName);
				File.WriteAllText(index.GetChildFile("SDS_Info.ini").FullName, "[SDS]\nVersion=2.0.0.0\n");
				File.WriteAllText(index.GetChildFile("SDS_ToDoNotOverwrite.txt").FullName, "keep.cfg\n");

				string parent = NewTemp();
				string destination = Path.Combine(parent, "dest");
				Directory.CreateDirectory(destination);
				File.WriteAllText(Path.Combine(destination, "SDS_Info.ini"), "[SDS]\nVersion=1.0.0.0\n");
				File.WriteAllText(Path.Combine(destination, "keep.cfg"), "local");
				File.WriteAllText(Path.Combine(destination, "same.txt"), "as installed");
				// The hash cache says same.txt already holds this version's content.
				new IniReader(Path.Combine(destination, "SDS_Cache.ini")).Write("Hashes", StringUtils.Hash(Path.Combine(destination, "same.txt")), hashes["same"]);

				var execution = new InstallUpdateJob(program, destination).Execute();
				Assert.Null(execution.ThrownException);
				Assert.Equal("new app", File.ReadAllText(Path.Combine(destination, "bin", "app.exe")));
				Assert.Equal("local", File.ReadAllText(Path.Combine(destination, "keep.cfg")));
				Assert.Equal("as installed", File.ReadAllText(Path.Combine(destination, "same.txt")));
				Assert.False(File.Exists(Path.Combine(parent, "evil.txt")));
				Assert.False(new IniReader(Path.Combine(destination, "SDS_Local.ini")).ReadBoolean("SDS", "IsUpdating", true));

				// The installed version is now the package's: a second run copies nothing.
				File.Delete(Path.Combine(destination, "bin", "app.exe"));
				new InstallUpdateJob(program, destination).Execute();
				Assert.False(File.Exists(Path.Combine(destination, "bin", "app.exe")));
				// The next version restores it, though its cached hash is unchanged.
				File.WriteAllText(index.GetChildFile("SDS_Info.ini").FullName, "[SDS]\nVersion=3.0.0.0\n");
				new InstallUpdateJob(program, destination).Execute();
				Assert.Equal("new app", File.ReadAllText(Path.Combine(destination, "bin", "app.exe")));
			}
			finally
			{
				Clean(program, new List<string>(hashes.Values).ToArray());
			}
		}

		[Fact]
		public void DownloadUpdateJobFetchesTheLatestVersionOverSoapAndLaysItOut()
		{
			string program = "sdstest" + Guid.NewGuid().ToString("N");
			byte[] content = Encoding.UTF8.GetBytes("program " + program);
			byte[] compressed = CompressionUtils.CompressBytes(content);
			string hash = HashOf(compressed);
			using (var service = new SoapListener())
			{
				service.Answers["GetLatestVersion"] = program + "_2.0.0.0";
				service.Answers["GetStorageContent"] = new XElement("Storage", new XElement("File", new XAttribute("Name", "app.exe"),
					new XAttribute("Hash", hash), new XAttribute("Length", compressed.Length), new XAttribute("Tag", "Programs"))).ToString();
				service.Answers["GetDownloadFileFromStorageUriPattern"] = SoapListener.Root + "files/{0}";
				service.Files[hash] = compressed;
				string destination = NewTemp();
				try
				{
					var execution = new DownloadUpdateJob(program, "1.0.0.0", DownloadUpdateType.AutoUpdate, "", destination).Execute();
					Assert.Null(execution.ThrownException);
					Assert.True(execution.CastJobResult<DownloadUpdateJobResult>().HasNewDownload);
					Assert.Contains("<SoftwareUpdateCode>" + program + "</SoftwareUpdateCode>", service.Requests[0]);
					Assert.Contains("<UpdateType>AutoUpdate</UpdateType>", service.Requests[0]);
					Assert.Contains("<storageName>" + program + "_2.0.0.0</storageName>", service.Requests[1]);
					var laidOut = SDSystemUtils.GetDirectory("Programs").GetChildDirectory(program).GetChildFile("app.exe");
					Assert.Equal(content, File.ReadAllBytes(laidOut.FullName));
					var localIni = new IniReader(Path.Combine(destination, "SDS_Local.ini"));
					Assert.Equal(program + "_2.0.0.0", localIni.ReadString("SDS", "LastDownloadId", ""));
					Assert.True(localIni.ReadBoolean("SDS", "NewDownload", false));

					// The same configuration again: nothing new, the storage is not asked.
					int asked = service.Requests.Count;
					execution = new DownloadUpdateJob(program, "1.0.0.0", DownloadUpdateType.AutoUpdate, "", destination).Execute();
					Assert.False(execution.CastJobResult<DownloadUpdateJobResult>().HasNewDownload);
					Assert.Equal(asked + 1, service.Requests.Count);
				}
				finally
				{
					Clean(program, hash);
				}
			}
		}

		[Fact]
		public void DownloadUpdateJobOfATestConfigurationPlacesItsToolsWithoutAProgram()
		{
			// The worker's "testdownload" action: a configuration and no program name.
			string tool = "sdstest" + Guid.NewGuid().ToString("N") + ".exe";
			byte[] content = Encoding.UTF8.GetBytes("tool " + tool);
			byte[] compressed = CompressionUtils.CompressBytes(content);
			string hash = HashOf(compressed);
			using (var service = new SoapListener())
			{
				service.Answers["GetStorageContent"] = new XElement("Storage", new XElement("File", new XAttribute("Name", tool),
					new XAttribute("Hash", hash), new XAttribute("Length", compressed.Length), new XAttribute("Tag", "Tools"))).ToString();
				service.Answers["GetDownloadFileFromStorageUriPattern"] = SoapListener.Root + "files/{0}";
				service.Files[hash] = compressed;
				var placed = SDSystemUtils.GetDirectory("Tools").GetChildFile(tool);
				try
				{
					var execution = new DownloadUpdateJob("test_1.0.0.0").Execute();
					Assert.Null(execution.ThrownException);
					Assert.Equal(content, File.ReadAllBytes(placed.FullName));
				}
				finally
				{
					File.Delete(placed.FullName);
					File.Delete(SDSystemUtils.GetDirectory("Files").GetChildFile(hash).FullName);
					File.Delete(SDSystemUtils.GetDirectory("Decompressed").GetChildFile(hash).FullName);
				}
			}
		}

		[Fact]
		public void DownloadUpdateJobRejectsAFileWhoseHashDiffers()
		{
			string program = "sdstest" + Guid.NewGuid().ToString("N");
			string hash = HashOf(Encoding.UTF8.GetBytes("expected " + program));
			using (var service = new SoapListener())
			{
				service.Answers["GetLatestVersion"] = program + "_2.0.0.0";
				service.Answers["GetStorageContent"] = new XElement("Storage", new XElement("File", new XAttribute("Name", "app.exe"),
					new XAttribute("Hash", hash), new XAttribute("Length", 20), new XAttribute("Tag", "Programs"))).ToString();
				service.Answers["GetDownloadFileFromStorageUriPattern"] = SoapListener.Root + "files/{0}";
				service.Files[hash] = CompressionUtils.CompressBytes(Encoding.UTF8.GetBytes("tampered " + program));
				string destination = NewTemp();
				try
				{
					var execution = new DownloadUpdateJob(program, "1.0.0.0", DownloadUpdateType.AutoUpdate, "", destination).Execute();
					Assert.IsType<ApplicationException>(execution.ThrownException);
					Assert.False(SDSystemUtils.GetDirectory("Files").GetChildFile(hash).Exists);
					Assert.False(SDSystemUtils.GetDirectory("Programs").GetChildDirectory(program, false).Exists);
					Assert.Equal("", new IniReader(Path.Combine(destination, "SDS_Local.ini")).ReadString("SDS", "LastDownloadId", ""));
				}
				finally
				{
					Clean(program, hash);
					// The rejected download stays in the cache folder as a temporary file.
					foreach (var file in Directory.GetFiles(SDSystemUtils.GetDirectory("Files").FullName, "*.tmp"))
						File.Delete(file);
				}
			}
		}
	}
}
