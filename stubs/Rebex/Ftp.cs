// Replacement for Rebex FTP's Ftp client (a paid library, not to be used), written from the
// callers: Connect keeps the address, Login opens the session through FluentFTP; the rest hands on
// to FluentFTP in the current remote folder.
using System;
using System.IO;
using System.Net;
using FluentFTP;
using FluentFTP.Proxy.SyncProxy;

namespace Rebex.Net
{
	public class Ftp : IDisposable
	{
		private FtpClient client;
		private string host;
		private int port;
		private long transferred;
		private volatile bool aborted;

		public bool Passive { get; set; } = true;
		public int Timeout { get; set; } = 60000;
		public FtpOptions Options { get; set; }
		/// <summary>Seconds between keep-alives during a transfer; any value turns socket keep-alive on.</summary>
		public int KeepAliveDuringTransferInterval { get; set; }
		public FtpProxy Proxy { get; set; }
		public FtpTransferType TransferType { get; set; } = FtpTransferType.Binary;
		/// <summary>FTP over TLS, as FileTransferClient connects.</summary>
		internal FtpEncryptionMode Encryption { get; set; }

		public event FtpTransferProgressEventHandler TransferProgress;

		public void Connect(string serverName, int serverPort)
		{
			host = serverName;
			port = serverPort;
		}

		public void Login(string userName, string password)
		{
			var credentials = new NetworkCredential(userName, password);
			if (Proxy == null || Proxy.ProxyType == FtpProxyType.None)
				client = new FtpClient(host, credentials, port);
			else
			{
				var profile = new FtpProxyProfile { ProxyHost = Proxy.Host, ProxyPort = Proxy.Port, ProxyCredentials = Proxy.Credentials, FtpHost = host, FtpPort = port, FtpCredentials = credentials };
				switch (Proxy.ProxyType)
				{
					case FtpProxyType.Socks4: client = new FtpClientSocks4Proxy(profile); break;
					case FtpProxyType.Socks4a: client = new FtpClientSocks4aProxy(profile); break;
					case FtpProxyType.Socks5: client = new FtpClientSocks5Proxy(profile); break;
					case FtpProxyType.HttpConnect: client = new FtpClientHttp11Proxy(profile); break;
					case FtpProxyType.FtpUser: client = new FtpClientUserAtHostProxy(profile); break;
					default: throw new NotSupportedException("Proxy type " + Proxy.ProxyType);
				}
			}
			client.Config.EncryptionMode = Encryption;
			client.Config.DataConnectionType = Passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
			client.Config.ConnectTimeout = client.Config.ReadTimeout = client.Config.DataConnectionConnectTimeout = client.Config.DataConnectionReadTimeout = Timeout;
			client.Config.SocketKeepAlive = KeepAliveDuringTransferInterval > 0;
			// Rebex takes ".." in a path, as FtpHelper uses it to step back up.
			client.Config.SanitizeTraversal = false;
			client.Connect();
		}

		public void ChangeDirectory(string path) { client.SetWorkingDirectory(path); }
		public void CreateDirectory(string path) { client.CreateDirectory(path); }
		public string GetCurrentDirectory() { return client.GetWorkingDirectory(); }
		public void RemoveDirectory(string path) { client.DeleteDirectory(path); }
		public void DeleteFile(string path) { client.DeleteFile(path); }
		public void Rename(string fromPath, string toPath) { client.Rename(fromPath, toPath); }
		public bool FileExists(string path) { return client.FileExists(path); }

		/// <summary>The items of the current remote folder.</summary>
		public FtpList GetList()
		{
			return new FtpList(client.GetListing());
		}

		public long GetFileLength(string path)
		{
			long length = client.GetFileSize(path, -1);
			if (length < 0)
				throw new IOException("Cannot get the size of " + path);
			return length;
		}

		/// <summary>Downloads to the local file and returns its length.</summary>
		public long GetFile(string remotePath, string localPath)
		{
			Check(client.DownloadFile(localPath, remotePath, FtpLocalExists.Overwrite, FtpVerify.None, Progress()), remotePath);
			return new FileInfo(localPath).Length;
		}

		public long PutFile(string localPath, string remotePath)
		{
			Check(client.UploadFile(localPath, remotePath, FtpRemoteExists.Overwrite, false, FtpVerify.None, Progress()), remotePath);
			return new FileInfo(localPath).Length;
		}

		public long PutFile(Stream sourceStream, string remotePath)
		{
			return PutFile(sourceStream, remotePath, 0, -1);
		}

		/// <summary>Sends the stream; with restartPos above 0 the remote file is continued from that
		/// length with the stream's bytes from there on.</summary>
		public long PutFile(Stream sourceStream, string remotePath, long restartPos, long length)
		{
			long start = sourceStream.Position;
			Check(client.UploadStream(sourceStream, remotePath, restartPos > 0 ? FtpRemoteExists.Resume : FtpRemoteExists.Overwrite, false, Progress()), remotePath);
			return sourceStream.Position - start;
		}

		/// <summary>Stops the running transfer at its next progress step.</summary>
		public void Abort()
		{
			aborted = true;
		}

		public void Disconnect()
		{
			if (client != null && client.IsConnected)
				client.Disconnect();
		}

		public void Dispose()
		{
			if (client != null)
				client.Dispose();
		}

		private Action<FtpProgress> Progress()
		{
			transferred = 0;
			aborted = false;
			return p =>
			{
				long since = p.TransferredBytes - transferred;
				transferred = p.TransferredBytes;
				if (TransferProgress != null && since > 0)
					TransferProgress(this, new FtpTransferProgressEventArgs(since));
				if (aborted)
					throw new OperationCanceledException("Transfer aborted");
			};
		}

		private void Check(FtpStatus status, string path)
		{
			if (aborted)
				throw new OperationCanceledException("Transfer aborted");
			if (status == FtpStatus.Failed)
				throw new IOException("Transfer of " + path + " failed");
		}
	}
}
