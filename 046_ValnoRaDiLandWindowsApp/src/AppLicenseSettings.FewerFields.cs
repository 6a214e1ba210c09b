/*
 * Holds the licence's activation code and its two serial numbers, with storage for the given path
 * handled by FileSettingsBase.
 */
using ValnoRa.Base;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.WindowsApp
{
	public class AppLicenseSettings : FileSettingsBase
	{
		public AppLicenseSettings(string path)
			: base(path)
		{
		}

        public string ActivationCode { get; set; }
		public string IxvonoSerialNumber { get; set; }
		public string SerialNumber { get; set; }
	}
}
