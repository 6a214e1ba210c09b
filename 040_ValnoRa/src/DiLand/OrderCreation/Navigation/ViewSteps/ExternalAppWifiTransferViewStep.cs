/*
 * Shows the Wi-Fi receive step for an external app. It passes the transfer details, the hot folder
 * path and the DiLandConnect flag on to ExternalAppWifiTransferView.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ExternalAppWifiTransferViewStep : OrderViewStep
    {
        private readonly ExternalAppWifiTransferViewDetails details;
        /// <summary>
        /// The folder path goes unchanged to the view, which decides how received files land there.
        /// </summary>
        private readonly string hotFolder;
        private readonly bool useDiLandConnect;

        public ExternalAppWifiTransferViewStep(ExternalAppWifiTransferViewDetails details, string hotFolder, bool useDiLandConnect = false)
        {
            this.Title = "S_Views_ReceivePhotosFromWiFi_Title";
            // LongTimeout is set because a transfer from a phone can take longer than an ordinary
            // step.
            LongTimeout = true;
            this.details = details;
            this.hotFolder = hotFolder;
            this.useDiLandConnect = useDiLandConnect;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new ExternalAppWifiTransferView(this.details, this.hotFolder, this.useDiLandConnect);
        }
    }
}
