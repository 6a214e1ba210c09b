using System;
using ValnoRa.Base.Licensing.LicenseProviders;

namespace ValnoRa.DiLand.WindowsApp.Licensing
{
	/// <summary>
	/// Stand-in for the licence of the Brameren Lab edition, whose licence source is not part of
	/// this code: it never holds a valid licence and grants no feature.
	/// </summary>
	public sealed class BramerenLabLicenseProvider : LicenseProvider
	{
		public override void EnumerateLicensedFeatures(Action<string, object> addFeature)
		{
		}

		public override bool HasValidLicense(string applicationLicenseId, string computerCode)
		{
			return false;
		}
	}
}
