using System;
using System.Net;
using System.Collections;
using System.IO;

using Rebex.Net;

using ValnoRa.Common;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Summary description for FtpHelper.
	/// </summary>
	public sealed class FtpHelper
	{
		/// <summary>
		/// Timeout is in milliseconds (300000 = 5 minutes); the keep-alive interval below is in
		/// seconds, so a keep-alive goes out every minute during long transfers.
		/// </summary>
		public static readonly int StandardTimeout = 300000;
		public static readonly int StandardKeepAliveDuringTransferInterval = 60;

		private FtpHelper()
		{
		}

		/// <summary>
		/// Matching is exact and case-sensitive. Any unrecognised string, including "Socks4A" as
		/// listed on FtpAccountInfo.ProxyType, falls back to Socks4 rather than failing.
		/// </summary>
		public static FtpProxyType ConvertStringToProxyType(string proxyType)
		{
			switch(proxyType)
			{
				case "None":
					return Rebex.Net.FtpProxyType.None;
				case "Socks4":
					return Rebex.Net.FtpProxyType.Socks4;
				case "Socks4a":
					return Rebex.Net.FtpProxyType.Socks4a;
				case "Socks5":
					return Rebex.Net.FtpProxyType.Socks5;
				case "HttpConnect":
					return Rebex.Net.FtpProxyType.HttpConnect;
				case "FtpSite":
					return Rebex.Net.FtpProxyType.FtpSite;
				case "FtpUser":
					return Rebex.Net.FtpProxyType.FtpUser;
				case "FtpOpen":
					return Rebex.Net.FtpProxyType.FtpOpen;
				default:
					return Rebex.Net.FtpProxyType.Socks4;
			}
		}
		/// <summary>
		/// Conect to ftp using ftp account info
		/// </summary>
		/// <param name="ftpAccount"></param>
		/// <param name="suppressException">Suppress exception if/when ftp operation doesn't succeeded?</param>
		/// <returns>Rebex FTP</returns>
		public static Rebex.Net.Ftp ConnectToFtp(FtpAccountInfo ftpAccount, bool suppressException)
		{
			bool suppress = false;
			Rebex.Net.Ftp ftp = new Rebex.Net.Ftp();
			try
			{
				ftp.Passive = ftpAccount.PassiveMode;
				ftp.Timeout = StandardTimeout;
				ftp.Options |= Rebex.Net.FtpOptions.UseReSocket;
				ftp.Options |= Rebex.Net.FtpOptions.BufferResponse;
				ftp.KeepAliveDuringTransferInterval = StandardKeepAliveDuringTransferInterval;

				if(ftpAccount.UseProxy)
				{
					Rebex.Net.FtpProxyType proxyType = ConvertStringToProxyType(ftpAccount.ProxyType);
					if(ftpAccount.ProxyUser.Length > 0)
					{
						// An empty password becomes null before building the credential; the
						// caller's account object keeps its empty string for the next try.
						string proxyPassword = ftpAccount.ProxyPassword;
						if(proxyPassword.Length == 0) proxyPassword = null;
						ftp.Proxy = new Rebex.Net.FtpProxy(proxyType, ftpAccount.Proxy, ftpAccount.ProxyPort, new System.Net.NetworkCredential(ftpAccount.ProxyUser, proxyPassword));					
					}
					else
					{
						ftp.Proxy = new Rebex.Net.FtpProxy(proxyType, ftpAccount.Proxy, ftpAccount.ProxyPort);					
					}
				}
				ftp.Connect(ftpAccount.ServerName, ftpAccount.ServerPort);
				// Once connected, any failure in login, directory change or listing disconnects
				// before rethrowing, so a half-open session is never returned.
				try
				{
					ftp.Login(ftpAccount.UserName, ftpAccount.Password);
					ftp.TransferType = FtpTransferType.Binary;		
					ftp.ChangeDirectory(ftpAccount.BaseDirectory);
					// The listing result is discarded; it only proves the base directory can
					// actually be read before the connection counts as usable.
					ftp.GetList();
				}
				catch
				{
					ftp.Disconnect();
					throw;
				}
			}
			catch (Exception)
			{
				// With suppression on, every failure (including a bad proxy setting) yields null
				// instead of an exception.
				if(suppressException)
					suppress = true;
				else
					throw;
			}
			
			if(suppress) return null;
			
			return ftp;
		}

		/// <summary>
		/// Conect to first ftp which operation succeeded
		/// </summary>
		/// <param name="ftpAccounts">Array of FTP Account info</param>
		/// <returns>Rebex FTP</returns>
		public static Rebex.Net.Ftp ConnectToValidFtp(FtpAccountInfo[] ftpAccounts)
		{
			// Remembers only the first account tried, so that when none succeed its error can be
			// reproduced for the caller.
			FtpAccountInfo errorAccount = null;
			Rebex.Net.Ftp validFtp = null;
			foreach(FtpAccountInfo ftpAccount in ftpAccounts)
			{
				validFtp = ConnectToFtp(ftpAccount, true);
				if(errorAccount == null) errorAccount = ftpAccount;
				if(validFtp != null) break;
			}

			if(validFtp != null) return validFtp;

			// no ftp connection was successful, show the first problems occurred?
			if(errorAccount != null) 
				return ConnectToFtp(errorAccount, false);

			return null;
		}
		/// <summary>
		/// Checks availability of FTP Account
		/// </summary>
		/// <param name="ftpAccount"></param>
		public static void CheckFtpAvailability(FtpAccountInfo ftpAccount)
		{
			Rebex.Net.Ftp ftp = ConnectToFtp(ftpAccount, false);
			if(ftp != null) ftp.Dispose();
		}

		/// <summary>
		/// Checks if it exists a directory item in the list.
		/// </summary>
		/// <param name="items">List of items.</param>
		/// <param name="directory">Directory name.</param>
		/// <returns>True if it exists a directory item in the list.</returns>
		public static bool ContainsDirectory(FtpList items, string directory)
		{
			foreach(FtpItem item in items)
			{
				if(item.IsDirectory)
				{
					if(item.Name == directory) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks if it exists a file item in the list.
		/// </summary>
		/// <param name="items">List of items.</param>
		/// <param name="fileName">File name.</param>
		/// <returns>True if it exists a file item in the list.</returns>
		public static bool ContainsFile(FtpList items, string fileName)
		{
			foreach(FtpItem item in items)
			{
				if(item.IsFile)
				{
					// The comparison uses only the file-name part, so a full or relative path may
					// be passed in. Matching is case-sensitive.
					if(item.Name == Path.GetFileName(fileName)) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Delete directory content from Ftp Server.
		/// </summary>
		/// <param name="ftp">Ftp Server</param>
		/// <param name="itemName">Directory name.</param>
		public static void DeleteDirectory(Rebex.Net.Ftp ftp, string itemName)
		{
			// Recursive and relative to the current remote directory. The finally block always
			// steps back up with "..", even on failure, so the caller's working directory is
			// restored. The directory itself is removed only after it has been emptied and left.
			ftp.ChangeDirectory(itemName);
			try
			{
				Rebex.Net.FtpList items = ftp.GetList();
				foreach(Rebex.Net.FtpItem item in items)
				{
					if(item.IsDirectory)
					{
						DeleteDirectory(ftp, item.Name);
					}
					else
					{
						ftp.DeleteFile(item.Name);
					}
				}
			}
			finally
			{
				ftp.ChangeDirectory("..");
			}
			ftp.RemoveDirectory(itemName);
		}

		/// <summary>
		/// Download directory from Ftp Server.
		/// </summary>
		/// <param name="ftp">Ftp Server</param>
		/// <param name="localPath">Local path.</param>
		/// <param name="itemName">Directory name.</param>
		public static void DownloadDirectory(Rebex.Net.Ftp ftp, string localPath, string itemName)
		{
			// Files are first downloaded into a sibling "<name>.TMP" folder, which is renamed to
			// the final name only after the whole tree is fetched. GetOrders skips ".TMP" folders,
			// so a partial download is never listed as an order.
			string directoryName = Path.Combine(localPath, itemName);
			// Rejects remote names such as ".." or rooted paths that would resolve outside
			// localPath.
			if(!IsInsideDirectory(localPath, directoryName))
				throw new ArgumentException("Directory name must stay inside the local path.", "itemName");
			string tempDirectoryName = Path.ChangeExtension(directoryName, ".TMP");
			CommonHelper.CreateDirectoryIfNeed(tempDirectoryName);
			ftp.ChangeDirectory(itemName);
			try
			{
				Rebex.Net.FtpList items = ftp.GetList();
				foreach(Rebex.Net.FtpItem item in items)
				{
					string localName = Path.Combine(tempDirectoryName, item.Name);
					// Remote entries that would resolve outside the temp folder are silently
					// skipped.
					if(!IsInsideDirectory(tempDirectoryName, localName)) continue;
					if(item.IsDirectory)
					{
						CommonHelper.CreateDirectoryIfNeed(Path.ChangeExtension(localName, ".TMP"));
						DownloadDirectory(ftp, tempDirectoryName, item.Name);
					}
					else
					{
						// Files already present from an earlier interrupted run are not fetched
						// again, which lets a download resume.
						if(!File.Exists(localName))
						{
							string directory = Path.GetDirectoryName(localName);
							CommonHelper.CreateDirectoryIfNeed(directory);
							string tempFileName = CommonHelper.GetTempFileName(directory);
							// -1 means the server size is unknown, because the SIZE query failed.
							// In that case the first download is accepted without any length
							// check.
							long originalFileLength = -1;
							try
							{
								originalFileLength = ftp.GetFileLength(item.Name);
							}
							catch
							{
							}
							bool differentLength = false;
							int tries = 0;
							do
							{
								long fileLength = ftp.GetFile(item.Name, tempFileName);
								if(originalFileLength != -1)
								{
									differentLength = originalFileLength != fileLength;
									if(differentLength)
									{
										tries++;
										CommonHelper.ForceDeleteFile(tempFileName);
									}
								}
							} while(differentLength && tries < 5);
							File.Move(tempFileName, localName);
						}
					}
				}

				// Leftover temp files are removed before the rename, so the final folder holds
				// only the completed downloads.
				CommonHelper.DeleteTempFiles(tempDirectoryName);
				Directory.Move(tempDirectoryName, directoryName);
			}
			finally
			{
				ftp.ChangeDirectory("..");
			}
		}

		/// <summary>
		/// Checks whether a path lies below a base directory.
		/// </summary>
		private static bool IsInsideDirectory(string baseDirectory, string path)
		{
			// A separator is appended to the base, so "C:\a" does not count as containing "C:\ab".
			// The comparison ignores case, as Windows paths do.
			string fullBase = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Get directory list from Ftp Server.
		/// </summary>
		/// <param name="ftp">Ftp Server</param>
		/// <returns>List of directories.</returns>
		public static IList GetDirectories(Rebex.Net.Ftp ftp)
		{
			ArrayList directories = new ArrayList();
			Rebex.Net.FtpList items = ftp.GetList();
			foreach(Rebex.Net.FtpItem item in items)
			{
				if(item.IsDirectory)
				{
					directories.Add(item.Name);
				}
			}
			// Sorted with the default comparer for the current culture.
			directories.Sort();
			return directories;
		}		
	}
}
