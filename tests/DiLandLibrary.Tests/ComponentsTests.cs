using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Linq;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using MimeKit;
using Org.Mentalis.Files;
using ValnoRa.Base.Services.SymmetricEncryption;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Library.AutomaticaSystems;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen;
using ValnoRa.DiLand.Library.PrinterDrivers.CsjCx2Sts;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// The components: the e-mail photo source, the backup, the Citizen printers (and the CX-02's
	/// rolls) without their status DLL and the AutomaticaSystems payment terminal.
	/// </summary>
	[Collection("DiLand domain")]
	public class ComponentsTests
	{
		private readonly string root = TestRepository.NewFolder();

		public ComponentsTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>The encryption the program takes from its service manager: here a reversible XOR.</summary>
		private class XorEncryption : ISymmetricEncryptionService
		{
			public byte[] Encrypt(byte[] data, string password)
			{
				return data.Select((b, i) => (byte)(b ^ password[i % password.Length])).ToArray();
			}

			public byte[] Decrypt(byte[] data, string password)
			{
				return Encrypt(data, password);
			}
		}

		/// <summary>
		/// A POP3 server on 127.0.0.1 holding the given messages; it records the deleted ones and
		/// signals the end of the session.
		/// </summary>
		private static TcpListener StartPop3Server(string[] messages, List<int> deleted, ManualResetEvent quit)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() =>
			{
				using (var client = listener.AcceptTcpClient())
				using (var stream = client.GetStream())
				{
					var reader = new StreamReader(stream);
					var writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
					writer.WriteLine("+OK ready");
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						var words = line.Split(' ');
						switch (words[0].ToUpperInvariant())
						{
							case "CAPA":
								writer.Write("+OK\r\nUSER\r\nTOP\r\nUIDL\r\n.\r\n");
								break;
							case "PASS":
								writer.WriteLine(words[1] == "secret" ? "+OK" : "-ERR");
								break;
							case "STAT":
								writer.WriteLine("+OK {0} {1}", messages.Length, messages.Sum(x => x.Length));
								break;
							case "LIST":
								writer.Write("+OK\r\n" + string.Concat(messages.Select((x, i) => (i + 1) + " " + x.Length + "\r\n")) + ".\r\n");
								break;
							case "UIDL":
								writer.Write("+OK\r\n" + string.Concat(messages.Select((x, i) => (i + 1) + " m" + i + "\r\n")) + ".\r\n");
								break;
							case "TOP":
							case "RETR":
								var message = messages[int.Parse(words[1]) - 1];
								if (words[0].ToUpperInvariant() == "TOP")
									message = message.Substring(0, message.IndexOf("\r\n\r\n") + 4);
								writer.Write("+OK\r\n" + message.Replace("\r\n.", "\r\n..") + "\r\n.\r\n");
								break;
							case "DELE":
								deleted.Add(int.Parse(words[1]));
								writer.WriteLine("+OK");
								break;
							case "QUIT":
								writer.WriteLine("+OK");
								quit.Set();
								return;
							default:
								writer.WriteLine("+OK");
								break;
						}
					}
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		private static string MimeText(MimeMessage message)
		{
			using (var stream = new MemoryStream())
			{
				message.WriteTo(FormatOptions.Default.Clone(), stream);
				return System.Text.Encoding.ASCII.GetString(stream.ToArray()).Replace("\r\n", "\n").Replace("\n", "\r\n");
			}
		}

		[Fact]
		public void EmailPhotoSourceStoresThePhotosOfEachMailAndRepliesWithTheBarcode()
		{
			byte[] photo;
			using (var bitmap = new Bitmap(40, 30))
			using (var stream = new MemoryStream())
			{
				Graphics.FromImage(bitmap).Clear(Color.Blue);
				bitmap.Save(stream, ImageFormat.Jpeg);
				photo = stream.ToArray();
			}
			var withPhoto = new MimeMessage();
			withPhoto.From.Add(new MailboxAddress("Anna", "anna@example.com"));
			var body = new BodyBuilder { TextBody = "my photo" };
			body.Attachments.Add("photo.jpg", photo, new ContentType("image", "jpeg"));
			withPhoto.Body = body.ToMessageBody();
			var textOnly = new MimeMessage();
			textOnly.From.Add(new MailboxAddress("Bob", "bob@example.com"));
			textOnly.Body = new TextPart("plain") { Text = "no photo here" };

			var deleted = new List<int>();
			var quit = new ManualResetEvent(false);
			var listener = StartPop3Server(new[] { MimeText(withPhoto), MimeText(textOnly) }, deleted, quit);
			var replies = new List<XElement>();
			var replied = new ManualResetEvent(false);
			var sender = new EmailPhotoSourceUnlockEmailSender(x => { replies.Add(x); replied.Set(); });
			var manager = new EmailPhotoSourceManager(Path.Combine(root, "Emails"), new XorEncryption());
			var downloader = new EmailPhotoSourceDownloader(
				new EmailPhotoSourceDownloader.EmailPhotoSourceDownloaderContext { EmailPhotoSourceManager = manager, EmailSender = sender, GenerateBarcode = () => "2000001", GeneratePassword = () => "pw" },
				new EmailPhotoSourceDownloader.Pop3Credentials { Host = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, Username = "kiosk", Password = "secret" },
				TimeSpan.Zero, TimeSpan.FromHours(1));
			sender.Start();
			downloader.Start();
			try
			{
				Assert.True(quit.WaitOne(30000));
				Assert.True(replied.WaitOne(10000));
			}
			finally
			{
				downloader.Stop();
				sender.Stop();
				listener.Stop();
			}

			// Both mails leave the server; only the one with a photo is stored and answered.
			Assert.Equal(new[] { 1, 2 }, deleted);
			var reply = replies.Single();
			Assert.Equal("anna@example.com", (string)reply.Attribute("To"));
			Assert.Equal("2000001", (string)reply.Attribute("Barcode"));
			var destination = Path.Combine(root, "Unlocked");
			manager.ExtractAttachmentsTo("2000001", "2000001pw", destination);
			Assert.Equal(photo, File.ReadAllBytes(Path.Combine(destination, "photo.jpg")));
		}

		[Fact]
		public void BackupCopiesTheRepositoryTreeIntoTheConfiguredDirectory()
		{
			TestRepository.NewDatabase(root);
			string destination = Path.Combine(root, "Backup");
			using (var uow = new UnitOfWork())
			{
				Settings.GetSettings(uow).BackupDestinationDirectory = destination;
				uow.CommitChanges();
			}
			string data = DiLandRepository.Current.Directory.FullName;
			File.WriteAllText(Path.Combine(data, "a.txt"), "first");
			Directory.CreateDirectory(Path.Combine(data, "Orders"));
			File.WriteAllText(Path.Combine(data, "Orders", "b.txt"), "second");

			var backup = new BackupExecutor();
			backup.Start();
			try
			{
				backup.WakeUp();
				string copied = Path.Combine(destination, "Orders", "b.txt");
				for (int i = 0; i < 100 && !File.Exists(copied); i++)
					Thread.Sleep(200);
			}
			finally
			{
				backup.Stop();
			}

			Assert.Equal("first", File.ReadAllText(Path.Combine(destination, "a.txt")));
			Assert.Equal("second", File.ReadAllText(Path.Combine(destination, "Orders", "b.txt")));
		}

		[Fact]
		public void CitizenPrintersAreNoneAndTheStatusApiMarkedBlockedWhenItDoesNotAnswer()
		{
			// Here the status DLL is missing: "API down" is told apart from "no printers".
			Assert.Empty(CitizenHelper.GetPrinters());
			Assert.True(CitizenHelper.IsCspStatApiBlocked);
		}

		[Fact]
		public void ACx02RollServesEachFormatOfItsWidthNoLongerThanIt()
		{
			// Below GetPrinters, which reads the printer and its roll through the missing DLL.
			var printer = new PrinterDriverPrinter("CX-02") { InstalledMedia = "15x20" };
			typeof(CsjCx2StsPrinterDriver).GetMethod("AddFormats", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { printer });
			Assert.Equal(new[] { "10x15", "15x20" }, printer.Formats.Where(x => x.IsAvailable).Select(x => x.Id));
		}

		[DllImport("libc")]
		private static extern int grantpt(int fd);

		[DllImport("libc")]
		private static extern int unlockpt(int fd);

		[DllImport("libc")]
		private static extern IntPtr ptsname(int fd);

		private static string Read(FileStream master, int count)
		{
			var buffer = new byte[count];
			for (int read = 0; read < count;)
				read += master.Read(buffer, read, count - read);
			return System.Text.Encoding.ASCII.GetString(buffer);
		}

		/// <summary>
		/// The terminal sits on the other end of a pseudo-terminal. Mono's SerialPort cannot open a
		/// pseudo-terminal (it sets modem lines) and raises no DataReceived, so the test puts the
		/// port's stream on the terminal's line and calls the interface's receive handler.
		/// </summary>
		[Fact]
		public void AutomaticaSystemsTerminalChargesAndReportsThePayment()
		{
			var master = new FileStream("/dev/ptmx", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			int masterFd = (int)master.SafeFileHandle.DangerousGetHandle();
			grantpt(masterFd);
			unlockpt(masterFd);
			string line = Marshal.PtrToStringAnsi(ptsname(masterFd));
			Process.Start(new ProcessStartInfo("stty", "-F " + line + " raw -echo") { UseShellExecute = false }).WaitForExit();
			var slave = new FileStream(line, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
			string ini = Path.Combine(root, "Automatica.ini");
			new IniReader(ini).Write("ConnectionParams", "PortName", line);

			var terminal = new AutomaticaSystemsInterface(new IniReader(ini));
			var port = (SerialPort)typeof(AutomaticaSystemsInterface).GetField("serialPort", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(terminal);
			var streamType = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
			object stream = FormatterServices.GetUninitializedObject(streamType);
			streamType.GetField("fd", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stream, (int)slave.SafeFileHandle.DangerousGetHandle());
			streamType.GetField("read_timeout", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stream, SerialPort.InfiniteTimeout);
			streamType.GetField("write_timeout", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stream, SerialPort.InfiniteTimeout);
			typeof(SerialPort).GetField("stream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(port, stream);
			typeof(SerialPort).GetField("is_open", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(port, true);
			MethodInfo receive = typeof(AutomaticaSystemsInterface).GetMethod("SerialPort_DataReceived", BindingFlags.NonPublic | BindingFlags.Instance);
			Action<string> reply = text =>
			{
				var bytes = System.Text.Encoding.ASCII.GetBytes(text);
				master.Write(bytes, 0, bytes.Length);
				master.Flush();
				for (int i = 0; i < 50 && port.BytesToRead < bytes.Length; i++)
					Thread.Sleep(20);
				receive.Invoke(terminal, new object[] { port, null });
			};

			var payment = new AutomaticaSystemsPaymentSystem(terminal);
			int completed = 0, failed = 0;
			payment.PaymentCompleted += (s, e) => completed++;
			terminal.PaymentFailed += (s, e) => failed++;

			// 12.345 is charged as 1234 cents, framed STX 'A' command ETX.
			payment.Open(12.345m);
			Assert.Equal("\u0002APAG001234\u0003", Read(master, 12));
			// A reply split over two reads, after noise, completes the payment once.
			reply("xx\u0002apag");
			Assert.Equal(0, completed);
			reply("_ok\u0003");
			Assert.Equal(1, completed);
			reply("\u0002apag_nok\u0003\u0002aother\u0003");
			Assert.Equal(1, failed);
			// Closing aborts; one counter is padded with a zero one.
			payment.Close(0);
			Assert.Equal("\u0002APAGA_ABORT\u0003", Read(master, 13));
			terminal.UpdateRemainingPrints(new[] { 5 });
			Assert.Equal("\u0002ASTK005000\u0003", Read(master, 12));
			slave.Dispose();
			master.Dispose();
		}
	}
}
