/*
 * License provider that accepts every license check and reports a fixed set of features, with the
 * "Demo" feature taken from the constructor flag, true by default.
 */
using ValnoRa.Base.Licensing.LicenseProviders;
using System;

namespace ValnoRa.DiLand.SL.SilverlightApp.Licensing
{
    public sealed class DiLandDemoLicenseProvider : LicenseProvider
    {
        private readonly bool demoFlag;

        public DiLandDemoLicenseProvider(bool demoFlag = true)
        {
            this.demoFlag = demoFlag;
        }

        public override void EnumerateLicensedFeatures(Action<string, object> a)
        {
            // IxvonoOutputProfile and WindowsPrinterOutputProfile are not listed, unlike the
            // code-based features of the hardware-key provider.
            a("Events", true);
            a("SocialNetworks", true);
            a("DigitalSignage", true);
            // The only feature whose value can vary; constructing with false reports the same list
            // with Demo switched off.
            a("Demo", demoFlag);
            a("CreateOrEditDiLandStudioOrders", true);
            a("QuickBook", true);
            a("SupportsLanrenexMaticEnhance", true);
            a("CreativeDesign", true);
            a("SupportsEpsonAndFujiPrinters", true);
        }

        public override bool HasValidLicense(string applicationLicenseId, string computerCode)
        {
            return true;
        }
    }
}
