/*
 * Holds read-only display and timing settings loaded from the file at the given path through
 * ReadOnlyPropsSettingsBase. Each property declares its fallback with a DefaultValue attribute.
 */
using System.ComponentModel;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.WindowsApp
{
	public class AppReadOnlySettings : ReadOnlyPropsSettingsBase
	{
		public AppReadOnlySettings(string path) : base(path) {}

		/// <summary>
		/// Both intervals are counted in seconds, so the default of 300 means every five minutes.
		/// </summary>
		[DefaultValue(300)]
		public int DownloadAndImportConfigurationEverySeconds { get; set; }

		[DefaultValue(300)]
		public int ImportServerDigitalSignageEverySeconds { get; set; }

		/// <summary>
		/// The option size limits and the order and screen margins below all declare 0 as their
		/// default.
		/// </summary>
		[DefaultValue(0d)]
		public double OptionMaxHeight { get; set; }

		[DefaultValue(0d)]
		public double OptionMaxWidth { get; set; }

		[DefaultValue(0d)]
		public double OptionMinHeight { get; set; }

		[DefaultValue(0d)]
		public double OptionMinWidth { get; set; }

		[DefaultValue(0d)]
		public double OrderMarginFromBottom { get; set; }

		[DefaultValue(0d)]
		public double OrderMarginFromLeft { get; set; }

		[DefaultValue(0d)]
		public double OrderMarginFromRight { get; set; }

		[DefaultValue(0d)]
		public double OrderMarginFromTop { get; set; }
		
		[DefaultValue(0d)]
		public double ScreenMarginFromBottom { get; set; }

		[DefaultValue(0d)]
		public double ScreenMarginFromLeft { get; set; }

		[DefaultValue(0d)]
		public double ScreenMarginFromRight { get; set; }

		[DefaultValue(0d)]
		public double ScreenMarginFromTop { get; set; }
	}
}
