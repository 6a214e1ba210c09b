// Stand-in for WlanManager's hosted-network manager (Windows WLAN API, not to be had): this
// machine has no hosted network, so it is never enabled or started and Config/Start fail with a
// Reason.
namespace WlanManager
{
	public class WlanHostedNetworkManager
	{
		public bool IsEnabled
		{
			get { return false; }
		}

		public bool IsStarted
		{
			get { return false; }
		}

		public string SSID
		{
			get { return string.Empty; }
		}

		public string Password
		{
			get { return string.Empty; }
		}

		public string Reason { get; private set; }

		public void Config(bool force, string ssid, string password)
		{
			Reason = NotThere;
		}

		public void Start()
		{
			Reason = NotThere;
		}

		const string NotThere = "No hosted network is available on this machine.";
	}
}
