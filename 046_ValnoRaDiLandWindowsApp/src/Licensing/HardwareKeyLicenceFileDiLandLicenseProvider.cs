/*
 * Gives DiLandLicenseProvider its candidate codes from an encrypted HardwareKeyLicenceFile and
 * reads them again on every Refresh.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValnoRa.DiLand.WindowsApp.Licensing
{
	public class HardwareKeyLicenceFileDiLandLicenseProvider : DiLandLicenseProvider
	{
		private readonly string path;
		private List<string> activationCodes = new List<string>();
		
		public HardwareKeyLicenceFileDiLandLicenseProvider(string path)
		{
			this.path = path;
			this.Refresh();
		}

		public override void Refresh()
		{
			base.Refresh();
			// If the file is missing, the earlier list stays in use; on the first Refresh that
			// list is empty.
			if (File.Exists(this.path))
			{
				HardwareKeyLicenceFile hkf = new HardwareKeyLicenceFile(this.path);
				// Copies the list so the provider holds its own instance.
				activationCodes = hkf.Codes.ToList<string>();
			}
		}

		protected override ICollection<string> GetActivationCodes()
		{
			return activationCodes;
		}

	}
}
