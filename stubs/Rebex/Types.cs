// Replacement for Rebex FTP's small types (a paid library, not to be used), written from the
// callers: options, proxy settings, listing items and the transfer progress event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using FluentFTP;

namespace Rebex.Net
{
	public enum FtpProxyType { None, Socks4, Socks4a, Socks5, HttpConnect, FtpSite, FtpUser, FtpOpen }

	/// <summary>Accepted; FluentFTP needs neither.</summary>
	[Flags]
	public enum FtpOptions { None = 0, UseReSocket = 1, BufferResponse = 2 }

	public enum FtpTransferType { Ascii, Binary }

	public class FtpProxy
	{
		public FtpProxy(FtpProxyType proxyType, string host, int port) : this(proxyType, host, port, null) { }

		public FtpProxy(FtpProxyType proxyType, string host, int port, NetworkCredential credentials)
		{
			ProxyType = proxyType;
			Host = host;
			Port = port;
			Credentials = credentials;
		}

		public FtpProxyType ProxyType { get; private set; }
		public string Host { get; private set; }
		public int Port { get; private set; }
		public NetworkCredential Credentials { get; private set; }
	}

	public class FtpItem
	{
		internal FtpItem(FtpListItem item)
		{
			Name = item.Name;
			IsDirectory = item.Type == FtpObjectType.Directory;
			IsFile = item.Type == FtpObjectType.File;
		}

		public string Name { get; private set; }
		public bool IsDirectory { get; private set; }
		public bool IsFile { get; private set; }
	}

	public class FtpList : IEnumerable
	{
		private readonly List<FtpItem> items;

		internal FtpList(IEnumerable<FtpListItem> listing) { items = listing.Select(i => new FtpItem(i)).ToList(); }

		public int Count { get { return items.Count; } }
		public FtpItem this[int index] { get { return items[index]; } }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	public delegate void FtpTransferProgressEventHandler(object sender, FtpTransferProgressEventArgs e);

	public class FtpTransferProgressEventArgs : EventArgs
	{
		public FtpTransferProgressEventArgs(long bytesSinceLastEvent) { BytesSinceLastEvent = bytesSinceLastEvent; }
		public long BytesSinceLastEvent { get; private set; }
	}
}
