/*
 * Read-only settings from the given path that hold two refresh intervals in seconds, each declared
 * with a default of 300, which is five minutes.
 */
using System.ComponentModel;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.WindowsApp
{
	public class AppReadOnlySettings : ReadOnlyPropsSettingsBase
	{
		public AppReadOnlySettings(string path)
			: base(path)
		{
		}
        		
		[DefaultValue(300)]
		public int DownloadAndImportConfigurationEverySeconds { get; set; }

		[DefaultValue(300)]
		public int ImportServerDigitalSignageEverySeconds { get; set; }
	}
}
