/*
 * Gives DiLandLicenseProvider one candidate code: the ActivationCode property of a properties
 * file, or an empty string. An empty string fails the 24-character length check.
 */
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base.Configuration;

namespace ValnoRa.DiLand.WindowsApp.Licensing
{
	public class LocalFileDiLandLicenseProvider : DiLandLicenseProvider
	{
		private readonly string path;
		private Props props;

		public LocalFileDiLandLicenseProvider(string path)
		{
			this.path = path;
			Refresh();
		}

		public override void Refresh()
		{
			base.Refresh();
			if (File.Exists(this.path))
			{
				this.props = new Props(this.path);
			}
			else
			{
				// An empty Props when the file is missing keeps GetActivationCodes working.
				this.props = new Props();
			}
		}

		protected override ICollection<string> GetActivationCodes()
		{
			return new[] { props.GetProperty("ActivationCode", string.Empty) };
		}
	}
}
