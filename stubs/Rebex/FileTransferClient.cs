// Replacement for Rebex's file-transfer client and its listing types (a paid library, not to be
// used), written from the callers: FTP and FTP over TLS hand on to the Ftp class here (FluentFTP);
// SFTP is not served.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluentFTP;

namespace Rebex.IO
{
	public class FileSystemItem
	{
		internal FileSystemItem(string name, bool isDirectory, bool isFile)
		{
			Name = name;
			IsDirectory = isDirectory;
			IsFile = isFile;
		}

		public string Name { get; private set; }
		public bool IsDirectory { get; private set; }
		public bool IsFile { get; private set; }
	}

	public class FileSystemItemCollection : IEnumerable<FileSystemItem>
	{
		private readonly List<FileSystemItem> items;

		internal FileSystemItemCollection(IEnumerable<FileSystemItem> items) { this.items = items.ToList(); }

		public int Count { get { return items.Count; } }
		public FileSystemItem this[int index] { get { return items[index]; } }
		public IEnumerator<FileSystemItem> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
	}
}

namespace Rebex.Net
{
	using Rebex.IO;

	public enum FileTransferMode { Ftp, FtpSslImplicit, FtpSslExplicit, Sftp }

	public enum TransferType { Ascii, Binary }

	public class TransferProgressChangedEventArgs : EventArgs
	{
		public TransferProgressChangedEventArgs(long bytesSinceLastEvent) { BytesSinceLastEvent = bytesSinceLastEvent; }
		public long BytesSinceLastEvent { get; private set; }
	}

	public interface IFtp : IDisposable
	{
		event EventHandler<TransferProgressChangedEventArgs> TransferProgressChanged;
		void Abort();
		void ChangeDirectory(string path);
		void CreateDirectory(string path);
		string GetCurrentDirectory();
		void Disconnect();
		long GetFileLength(string path);
		FileSystemItemCollection GetList();
		long PutFile(string localPath, string remotePath);
		long PutFile(Stream sourceStream, string remotePath);
		long PutFile(Stream sourceStream, string remotePath, long restartPos, long length);
		void Rename(string fromPath, string toPath);
	}

	public class FileTransferClientSettings
	{
		public bool SendDataAsynchronously { get; set; }
	}

	public class FileTransferClient : IFtp
	{
		private readonly Ftp ftp = new Ftp();

		public FileTransferClient()
		{
			Settings = new FileTransferClientSettings();
			ftp.TransferProgress += (sender, e) =>
			{
				if (TransferProgressChanged != null)
					TransferProgressChanged(this, new TransferProgressChangedEventArgs(e.BytesSinceLastEvent));
			};
		}

		public event EventHandler<TransferProgressChangedEventArgs> TransferProgressChanged;

		public bool FtpPassiveMode { get { return ftp.Passive; } set { ftp.Passive = value; } }
		public FileTransferClientSettings Settings { get; private set; }
		public int Timeout { get { return ftp.Timeout; } set { ftp.Timeout = value; } }
		/// <summary>Files always go as they are (binary).</summary>
		public TransferType TransferType { get; set; }

		public void Connect(string serverName, int serverPort, FileTransferMode mode)
		{
			if (mode == FileTransferMode.Sftp)
				throw new NotSupportedException("SFTP");
			ftp.Encryption = mode == FileTransferMode.FtpSslImplicit ? FtpEncryptionMode.Implicit
				: mode == FileTransferMode.FtpSslExplicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
			ftp.Connect(serverName, serverPort);
		}

		public void Login(string userName, string password)
		{
			ftp.Login(userName, password);
		}

		public void Abort() { ftp.Abort(); }
		public void ChangeDirectory(string path) { ftp.ChangeDirectory(path); }
		public void CreateDirectory(string path) { ftp.CreateDirectory(path); }
		public string GetCurrentDirectory() { return ftp.GetCurrentDirectory(); }
		public void Disconnect() { ftp.Disconnect(); }
		public void Dispose() { ftp.Dispose(); }
		public long GetFileLength(string path) { return ftp.GetFileLength(path); }
		public long PutFile(string localPath, string remotePath) { return ftp.PutFile(localPath, remotePath); }
		public long PutFile(Stream sourceStream, string remotePath) { return ftp.PutFile(sourceStream, remotePath); }
		public long PutFile(Stream sourceStream, string remotePath, long restartPos, long length) { return ftp.PutFile(sourceStream, remotePath, restartPos, length); }
		public void Rename(string fromPath, string toPath) { ftp.Rename(fromPath, toPath); }

		public FileSystemItemCollection GetList()
		{
			return new FileSystemItemCollection(ftp.GetList().Cast<FtpItem>().Select(x => new FileSystemItem(x.Name, x.IsDirectory, x.IsFile)));
		}
	}
}
