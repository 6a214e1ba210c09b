/*
 * Reads one activation code from a properties file at the given path, reloading it on each
 * Refresh, so GetActivationCodes always returns exactly one entry.
 */
namespace ValnoRa.DiLand.WindowsApp.Licensing
{
	using System.Collections.Generic;
	using System.IO;

	public class LocalFileDiLandLicenseProvider : DiLandLicenseProvider
	{
		private readonly string path;

		private ValnoRa.Base.Configuration.Props props;
		public LocalFileDiLandLicenseProvider(string path)
		{
			// Must be assigned before Refresh, which reads it.
			this.path = path;
			Refresh();
		}

		public override void Refresh()
		{
			base.Refresh();
			if(File.Exists(path))
			{
				props = new ValnoRa.Base.Configuration.Props( path);
				return;
			}
			props = new ValnoRa.Base.Configuration.Props();
		}


		protected override ICollection<string> GetActivationCodes()
		{
			return new string[]{ props.GetProperty<string>("ActivationCode", string.Empty) };
		}
	}
}
