// Stand-in for the Wireless Communication Library's Wi-Fi soft access point (a Windows device
// API): there is no Wi-Fi adapter here, so Start fails with an error code and it is never active.
namespace wclWiFi
{
	public class wclWiFiSoftAP
	{
		/// <summary>
		/// The error code Start returns: no Wi-Fi adapter.
		/// </summary>
		public const int NoAdapter = 1;

		public bool Active
		{
			get { return false; }
		}

		public int Start(string ssid, string password)
		{
			return NoAdapter;
		}

		public int Stop()
		{
			return NoAdapter;
		}

		public int GetSsid(out string ssid)
		{
			ssid = string.Empty;
			return NoAdapter;
		}

		public int GetPassphrase(out string passphrase)
		{
			passphrase = string.Empty;
			return NoAdapter;
		}
	}
}
