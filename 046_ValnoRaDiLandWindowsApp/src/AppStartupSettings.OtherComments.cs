/*
 * Read-only startup settings from the given path, holding only ApplicationId, which is declared
 * with the default "Standard".
 */
using System;
using System.ComponentModel;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.WindowsApp
{
	public class AppStartupSettings : ReadOnlyPropsSettingsBase
	{
		public AppStartupSettings(string path)
			: base(path)
		{
		}

		[DefaultValue("Standard")]
		public string ApplicationId { get; set; }
	}
}
