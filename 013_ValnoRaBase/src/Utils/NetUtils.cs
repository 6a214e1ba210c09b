/*
 * Network helpers that pick a likely LAN address among the host's IPv4 addresses, stream a
 * download to disk with progress callbacks, probe a TCP port with a timeout, and decide whether
 * the internet is reachable. The target list for that check is read from configuration once, when
 * the class is first used. The check pings the targets in parallel and, only if no ping succeeds,
 * tries opening each one through a web client; any single success returns true.
 */
namespace ValnoRa.Base.Utils {
	using Components;
	using Logging;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Net.Sockets;

	public static class NetUtils {
		// The appSettings key InternetCheckUrls (comma-separated) replaces the addresses probed.
		private static readonly string[] InternetCheckUrls = System.Configuration.ConfigurationManager.AppSettings["InternetCheckUrls"]?.Split(',') ?? new[] { "8.8.8.8", "8.8.4.4", "https://www.google.com", "https://www.microsoft.com", "https://www.facebook.com" };

		#region Public Methods and Operators

		public static bool CheckForInternetConnection() {
			return GetCanConnectToTheInternet();
		}

		public static string ChooseBestIPAddress(ICollection<string> ipAddresses) {
			string[] baseAddresses = {
				// Elijo la red mas espec√≠fica primero
				"192.168.0.", "192.168.1.", "192.168."
			};
			foreach (string baseAddress in baseAddresses) {
				foreach (string ipAddress in ipAddresses) {
					if (ipAddress.StartsWith(baseAddress, StringComparison.OrdinalIgnoreCase)) {
						return ipAddress;
					}
				}
			}

			return ipAddresses.FirstOrDefault();
		}

		/// <summary>
		/// Creates the output folder if needed. It then copies the response in 8 KB chunks and
		/// calls onProgress after each chunk with bytes so far, total bytes and percent.
		/// </summary>
		public static void DownloadFile(string url, string outputFile, Action<long, long, int> onProgress) {
			string directory = Path.GetDirectoryName(outputFile);
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory)) {
				Directory.CreateDirectory(directory);
			}

			using (var client = new WebClient()) {
				using (Stream source = client.OpenRead(url)) {
					using (FileStream target = File.Create(outputFile)) {
						var buffer = new byte[8192]; // 8KB
						int bytesRead = 0;
						long bytesSoFar = 0L;
						// The total comes from Content-Length; when that header is missing Convert
						// yields 0 and percent stays 0. Example: 4096 of 16384 bytes reports 25.
						long totalBytes = Convert.ToInt64(client.ResponseHeaders["Content-Length"]);
						while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0) {
							bytesSoFar += bytesRead;
							target.Write(buffer, 0, bytesRead);
							// Calculamos el porcentaje
							var percent = totalBytes > 0 ? Convert.ToInt32(bytesSoFar * 100 / totalBytes) : 0;
							// informamos del progreso
							onProgress(bytesSoFar, totalBytes, percent);
						}
					}
				}
			}
		}

		public static List<string> GetInterNetworkIPAddresses() {
			string hostName = string.Empty;
			// An empty host name makes Dns.GetHostEntry resolve the local machine, and only IPv4
			// addresses are kept.
			var hostEntry = Dns.GetHostEntry(hostName);
			var addressList = hostEntry.AddressList;
			var list = new List<string>();
			foreach (var address in addressList) {
				if (address.AddressFamily == AddressFamily.InterNetwork) {
					list.Add(address.ToString());
				}
			}

			return list;
		}

		public static string GetLocalIpAddress() {
			var ipAddresses = GetInterNetworkIPAddresses();
			return ChooseBestIPAddress(ipAddresses);
		}

		public static bool IsConnectionAvailable(string host, int port, TimeSpan timeout) {
			using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
				IAsyncResult result = client.BeginConnect(host, port, null, null);

				// Returns true only if the asynchronous connect finished within timeout and the
				// socket reports itself connected.
				bool success = result.AsyncWaitHandle.WaitOne(timeout, true);
				return success && client.Connected;
			}
		}

		private static bool GetCanConnectToTheInternet() {
			try {
				string[] urls = InternetCheckUrls;

				// Each target gets one ping with a 3-second timeout and a 32-byte buffer, and any
				// exception counts as a failure for that target.
				const int timeOut = 3000; // 3 seconds
				const int pingTries = 1;
				if (urls.AsParallel().Any(url => {
						for (int i = 0; i < pingTries; i++) {
							try {
								var ping = new Ping();
								var buffer = new byte[32];
								var packetOptions = new PingOptions();
								var reply = ping.Send(url, timeOut, buffer, packetOptions);
								if (reply.Status == IPStatus.Success) {
									return true;
								}
							} catch {
							}
						}

						return false;
					})) {
					return true;
				}

				if (urls.AsParallel().Any(url => {
						try {
							using (var client = new WebClientWithTimeout(timeOut)) {
								using (client.OpenRead(url)) {
									return true;
								}
							}
						} catch {
						}

						return false;
					})) {
					return true;
				}
			} catch (Exception exc) {
				// Errors outside the per-target handlers are logged and reported as no connection.
				LogManager.GenericLogger.Error(exc);
			}

			return false;
		}

		#endregion
	}
}
