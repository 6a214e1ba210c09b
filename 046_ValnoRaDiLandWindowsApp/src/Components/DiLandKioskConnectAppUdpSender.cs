/*
 * Discovers which hosts on the local IPv4 networks answer as kiosk peers and keeps their
 * addresses. Every second the interval worker calls Send. Send takes the first three octets of
 * each interface's broadcast address and pings hosts .1 to .254 asynchronously. Each successful
 * ping starts an asynchronous HTTP GET on port 52000 that carries this kiosk's name and IP. A
 * response containing "OK" adds the host to validIPs under a lock, because these callbacks run on
 * other threads. The shown code only adds to validIPs and never removes from it. GetValidIPs hands
 * out a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using ValnoRa.Base.Workers;

namespace ValnoRa.DiLand.WindowsApp.Components
{
    public class DiLandKioskConnectAppUdpSender : IntervalWorker
    {
        #region Constructors

        /// <summary>
        /// The base interval of one second sets how often OnInvoke runs a full scan.
        /// </summary>
        public DiLandKioskConnectAppUdpSender(string name, string ip)
            : base(TimeSpan.FromSeconds(1))
        {
            kioskName = name;
            kioskIP = ip;
        }

        #endregion

        #region Public methods

        public ICollection<string> GetValidIPs()
        {
            lock (validIPsSyncObject)
            {
                // Copies the list while holding the lock, so callers can enumerate the result
                // while download callbacks keep adding hosts.
                return validIPs.ToList();
            }
        }

        public void Send()
        {
            // For each broadcast address try ping

            foreach (IPAddress broadcastAddress in GetAllBroadcastAddresses())
            {
                // A failure while handling one broadcast address skips only that network; the
                // other interfaces are still scanned.
                try
                {
                    // I need hour IP network
                    string[] ip = broadcastAddress.ToString().Split('.');
                    string ipNetwork = ip[0] + "." + ip[1] + "." + ip[2];

                    // Scan all my IP network
                    for (int i = 1; i < 255; i++)
                    {
                        // Errors for a single host are swallowed so the remaining hosts are still
                        // tried. Only WorkerStopException, raised when a stop is requested, ends
                        // the whole scan at once.
                        try
                        {
                            CheckStatus();

                            string host = string.Format("{0}.{1}", ipNetwork, i);
                            // The URL is built now and carried in PingData, so the ping callback
                            // knows what to request without rebuilding it.
                            string url = string.Format("http://" + host + ":{0}/sendKioskIp&kioskName={1}&kioskIp={2}", 52000, kioskName, kioskIP);

                            Ping p = new Ping();
                            p.PingCompleted += WhenPingCompleted;

                            PingData pingData = new PingData()
                            {
                                Host = host,
                                Url = url
                            };

                            // Returns at once with a 100 ms timeout, so a single tick fires up to
                            // 254 pings per network in parallel. The reply is handled in
                            // WhenPingCompleted.
                            p.SendAsync(host, 100, pingData);
                        }
                        catch (WorkerStopException)
                        {
                            return;
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }
        }

        protected override void OnInvoke()
        {
            Send();
        }

        #endregion

        #region Private fields

        private readonly ICollection<string> validIPs = new List<string>();
        private readonly object validIPsSyncObject = new object();
        private int port = 4646;
        private string kioskIP;
        private string kioskName;

        #endregion

        #region Private methods

        private string GenerateXml()
        {
            return string.Format("<?xml version=\"1.0\"?><Kiosk><KioskName>{0}</KioskName><IPAddress>{1}</IPAddress></Kiosk>", kioskName, kioskIP);
        }

        /// <summary>
        /// Wireless interfaces come first, then Ethernet, and only IPv4 unicast addresses are used.
        /// Results are yielded lazily, so interfaces are read while Send iterates.
        /// </summary>
        private IEnumerable<IPAddress> GetAllBroadcastAddresses()
        {
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            IEnumerable<NetworkInterface> wireless = interfaces.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            IEnumerable<NetworkInterface> ethernet = interfaces.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet);

            List<NetworkInterface> allInterfaces = new List<NetworkInterface>();
            allInterfaces.AddRange(wireless);
            allInterfaces.AddRange(ethernet);

            foreach (NetworkInterface ni in allInterfaces)
            {
                foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        IPAddress address = IPAddress.Broadcast;

                        try
                        {
                            // Keep the scanned range to the /24 network that holds this address
                            byte[] maskBytes = ip.IPv4Mask.GetAddressBytes();
                            maskBytes[0] = maskBytes[1] = maskBytes[2] = 255;
                            address = GetBroadcastAddress(ip.Address, new IPAddress(maskBytes));
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }

                        yield return address;
                    }
                }
            }
        }

        private IPAddress GetBroadcastAddress(IPAddress ip, IPAddress mask)
        {
            byte[] ipBytes = ip.GetAddressBytes();
            byte[] maskBytes = mask.GetAddressBytes();

            if (ipBytes.Length != maskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            byte[] broadcast = new byte[ipBytes.Length];

            for (int i = 0; i < broadcast.Length; i++)
            {
                broadcast[i] = (byte)(ipBytes[i] | (maskBytes[i] ^ 255));
            }

            return new IPAddress(broadcast);
        }

        private void WhenDownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            // Only a completed, uncancelled response that contains "OK" (case-sensitive) counts;
            // the UserState is the PingData passed to DownloadStringAsync.
            if (e.Error == null && e.Cancelled == false && e.Result != null && e.Result.Contains("OK"))
            {
                PingData pingData = (PingData)e.UserState;

                lock (validIPsSyncObject)
                {
                    // The Contains check keeps each host in the list at most once, however many
                    // scans confirm it.
                    if (validIPs.Contains(pingData.Host) == false)
                    {
                        validIPs.Add(pingData.Host);
                    }
                }
            }
        }

        private void WhenPingCompleted(object sender, PingCompletedEventArgs e)
        {
            if (e.Reply != null && e.Reply.Status == IPStatus.Success)
            {
                // The response body is decoded as UTF-16 (Encoding.Unicode) before the "OK" check.
                WebClient client = new WebClient()
                {
                    Encoding = Encoding.Unicode,
                };
                client.DownloadStringCompleted += WhenDownloadStringCompleted;

                PingData pingData = (PingData)e.UserState;
                client.DownloadStringAsync(new Uri(pingData.Url), pingData);
            }
        }

        #endregion

        #region PingData

        /// <summary>
        /// The user state that travels through both the ping and the download callbacks, linking a
        /// reply back to its host and URL.
        /// </summary>
        private class PingData
        {
            public string Host { get; set; }

            public string Url { get; set; }
        }

        #endregion
    }
}
