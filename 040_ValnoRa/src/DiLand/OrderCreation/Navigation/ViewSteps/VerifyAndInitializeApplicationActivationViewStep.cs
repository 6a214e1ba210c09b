/*
 * Checks the software licence when startup has not yet recorded an activation, then writes a
 * compressed data file and starts the print-order web service. Edition-specific and demo licence
 * providers are each added to the licence manager only after it verifies them. Activation is then
 * checked and stored in the view state. On success the licensed features are installed and the
 * online activations are refreshed.
 */
using System.IO;
using System.Xml.Linq;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Licensing;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Licensing;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class VerifyAndInitializeApplicationActivationViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            var result = !ViewNavigator.ViewState.IsSoftwareActivated;
            return result;
        }

        protected override void OnExecute()
        {
            var licenseManager = DiLandApp.Core.CreateLicenseManager();
            var viewState = ViewNavigator.ViewState;

            if (DiLandApp.Core.SystemSettings.IsHomeClient)
            {
                var provider = new DiLandHomeLicenseProvider();
                if (licenseManager.VerifyLicenseProvider(provider))
                {
                    licenseManager.LicenseProviders.Add(provider);
                }
            }
            // These checks are independent, so more than one provider can be registered in the
            // same run.
            if (DiLandApp.Core.SystemSettings.IsBramerenLab)
            {
                var provider = new BramerenLabLicenseProvider();
                if (licenseManager.VerifyLicenseProvider(provider))
                {
                    licenseManager.LicenseProviders.Add(provider);
                }
            }
            if (viewState.EnterInDemoMode)
            {
                var provider = new DiLandDemoLicenseProvider(true, DiLandApp.Core.SystemSettings.DemoType);
                if (licenseManager.VerifyLicenseProvider(provider))
                {
                    licenseManager.LicenseProviders.Add(provider);
                    // The demo configuration is prepared only when the demo provider passes
                    // verification.
                    DiLandApp.Core.PrepareDemoConfiguration();
                }
            }

            viewState.IsSoftwareActivated = licenseManager.VerifyActivation();
            if (viewState.IsSoftwareActivated)
            {
                DiLandApp.Core.LicensedFeatures = new AppLicensedFeatures(licenseManager);
                DiLandApp.Core.EnsureOnlineActivationsAndRefreshFeatures(false);
            }

            // This part runs whatever the activation result, writing the concurrent web client
            // limit currently reported by the features.
            var doc = new XElement("Data");
            doc.SetAttributeValue("MaxNumberOfConcurrentWebClients", DiLandApp.Core.Features.MaxNumberOfConcurrentWebClients);
            File.WriteAllText(DiLandApp.Core.FileSystemEntries.PrintOrderWebServiceFile.FullName, ValnoRa.Base.Utils.WebSharedUtils.CompressString(doc.ToString()));

            // The service is started only after its data file has been written.
            DiLandApp.Core.StartPrintOrderWebService();
        }
    }
}
