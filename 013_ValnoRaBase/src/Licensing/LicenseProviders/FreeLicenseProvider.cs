/*
 * Grants a license unconditionally: every validity check returns true and no licensed features are
 * reported.
 */
namespace ValnoRa.Base.Licensing.LicenseProviders
{
    using System;

    public sealed class FreeLicenseProvider : LicenseProvider
    {
        public override void EnumerateLicensedFeatures(Action<string, object> a)
        {
        }

        public override bool HasValidLicense(string applicationLicenseId, string computerCode)
        {
            return true;
        }
    }
}
