using System;
using ValnoRa.Base.Licensing.LicenseProviders;

namespace ValnoRa.DiLand.WindowsApp.Licensing
{
	/// <summary>
	/// The licence of the IMAGO editions. How such a licence is proven is not known here, so this
	/// provider accepts no computer code and grants no feature: an IMAGO edition needs one of the
	/// other providers' activation.
	/// </summary>
	public sealed class ImagoLicenseProvider : LicenseProvider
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
