using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FubarDev.FtpServer;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using Org.Mentalis.Files;
using ValnoRa.DiLand;
using Xunit;

namespace OrderLibrary.Tests
{
	public class FtpTransferTests
	{
		[Fact]
		public async Task UploadWorkerSendsZippedOrdersAndResumesAPendingOne()
		{
			string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string remote = Directory.CreateDirectory(Path.Combine(root, "remote")).FullName;
			string orders = Directory.CreateDirectory(Path.Combine(root, "orders")).FullName;
			IniReader ini = new IniReader(Path.Combine(orders, "Orders.ini"));
			foreach (string name in new[] { "A", "B" })
			{
				File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(orders, name + ".COM")).FullName, "a.jpg"), new byte[50000]);
				ini.Write(name + ".COM", "OrderId", Guid.NewGuid().ToString());
				ini.Write(name + ".COM", "Confirmed", true);
				ini.Write(name + ".COM", "ZipRequired", true);
			}
			// B was cut off after 100 bytes: its upload goes on from there.
			byte[] sent = new byte[100];
			File.WriteAllBytes(Path.Combine(remote, "B.tmp"), sent);
			// The worker records transferred orders in the program's Data folder.
			Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Data"));

			await WithServer(remote, account =>
			{
				UploadOrdersWorkerThread worker = new UploadOrdersWorkerThread(orders, true, new FtpAccountInfo[] { account });
				worker.Start();
				Assert.True(worker.WaitHandle.WaitOne(60000));
				Assert.Null(worker.ThrownException);
			});

			byte[] a = File.ReadAllBytes(Path.Combine(orders, "A.COM", "A.zip")), b = File.ReadAllBytes(Path.Combine(orders, "B.COM", "B.zip"));
			Assert.Equal(a, File.ReadAllBytes(Path.Combine(remote, "A.zip")));
			Assert.Equal(sent.Concat(b.Skip(100)), File.ReadAllBytes(Path.Combine(remote, "B.zip")));
			// Nothing is left under a temporary name.
			Assert.Equal(2, Directory.GetFiles(remote).Length);
		}

		[Fact]
		public void RetryOfAFailedProxyAccountWithoutPasswordShowsTheConnectError()
		{
			FtpAccountInfo account = new FtpAccountInfo();
			account.ServerName = account.Proxy = "127.0.0.1";
			account.ServerPort = account.ProxyPort = FreePort();
			account.UseProxy = true;
			account.ProxyType = "Socks5";
			account.ProxyUser = "proxy";
			// Nothing listens on the port: the retry for the caller must report that, as the first try saw it.
			Exception error = Assert.ThrowsAny<Exception>(() => FtpHelper.ConnectToValidFtp(new FtpAccountInfo[] { account }));
			Assert.IsNotType<NullReferenceException>(error);
		}

		[Fact]
		public async Task DownloadDirectoryFetchesAnOrderWithASubfolder()
		{
			string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string remote = Directory.CreateDirectory(Path.Combine(root, "remote")).FullName;
			string local = Directory.CreateDirectory(Path.Combine(root, "local")).FullName;
			File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(remote, "A", "Sub")).FullName, "a.jpg"), new byte[100]);

			await WithServer(remote, account =>
			{
				Rebex.Net.Ftp ftp = FtpHelper.ConnectToFtp(account, false);
				try
				{
					FtpHelper.DownloadDirectory(ftp, local, "A");
				}
				finally
				{
					ftp.Disconnect();
				}
			});

			Assert.Equal(100, new FileInfo(Path.Combine(local, "A", "Sub", "a.jpg")).Length);
		}

		/// <summary>Runs the action with an anonymous account of a local FTP server serving the folder.</summary>
		private static async Task WithServer(string remote, Action<FtpAccountInfo> run)
		{
			int port = FreePort();
			ServiceCollection services = new ServiceCollection();
			services.Configure<DotNetFileSystemOptions>(o => o.RootPath = remote);
			services.Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = port; });
			services.AddFtpServer(b => b.UseDotNetFileSystem().EnableAnonymousAuthentication());
			// Not disposed: under Mono the server's dispose can race with a closing connection's own clean-up.
			ServiceProvider provider = services.BuildServiceProvider();
			IFtpServerHost server = provider.GetRequiredService<IFtpServerHost>();
			await server.StartAsync(CancellationToken.None);
			try
			{
				FtpAccountInfo account = new FtpAccountInfo();
				account.ServerName = "127.0.0.1";
				account.ServerPort = port;
				account.UserName = "anonymous";
				account.Password = "kiosk@example.com";
				account.BaseDirectory = "/";
				run(account);
			}
			finally
			{
				await server.StopAsync(CancellationToken.None);
			}
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
