/*
 * Reads the application id from the settings file at the given path; the declared default is
 * "Standard".
 */
using System.ComponentModel;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.WindowsApp
{
	public class AppStartupSettings : ReadOnlyPropsSettingsBase
	{
		public AppStartupSettings(string path) : base(path) {}

		[DefaultValue("Standard")]
		public string ApplicationId { get; set; }
	}
}
