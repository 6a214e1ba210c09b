using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Shows a DownloadAppView for the given transfer details, under the download-app title key.
    /// </summary>
    internal class DownloadAppViewStep : OrderViewStep
    {
        private readonly ExternalAppWifiTransferViewDetails details;

        public DownloadAppViewStep(ExternalAppWifiTransferViewDetails details)
        {
            this.Title = "S_Views_DownloadApp_Title";
            // LongTimeout is set because the user may need a while to install the app on a phone
            // before going on.
            LongTimeout = true;
            this.details = details;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new DownloadAppView(this.details);
        }
    }
}
