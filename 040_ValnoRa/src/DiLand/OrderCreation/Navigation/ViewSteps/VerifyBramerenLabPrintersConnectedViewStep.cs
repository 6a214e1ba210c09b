/*
 * For one edition, stops startup on a notice with a printer image. The notice appears when a
 * first-execution flag asks for it, or when no supported printer is counted. Its only choice is
 * OK, which moves to the next view without checking the printers again. The printer count queries
 * all printer types and keeps those marked for Brameren Lab activation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// For the Brameren Lab edition, shows a notice on the first execution or while no supported
    /// printer is connected.
    /// </summary>
    internal class VerifyBramerenLabPrintersConnectedViewStep : NextOperationViewStep
    {
        public VerifyBramerenLabPrintersConnectedViewStep()
        {
            Title = "S_Views_VerifyBramerenLabPrintersConnectedViewStep_Title";
            DisplayButtonBar = true;
            // The button bar stays visible while the default next button is hidden, leaving OK as
            // the way forward.
            ForceHideActivateNextViewButton = true;
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override bool Display()
        {
            if (!DiLandApp.Core.SystemSettings.IsBramerenLab)
            {
                return false;
            }
            // The flag is tested first, so when it is set the printers are not queried at all.
            return ViewNavigator.ViewState.ShowBramerenLabFirstExecutionPrintersConnectedAlert || 
                   GetNumberOfConnectedAndSupportedPrinters() == 0;
        }

        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("DS820-DX.png", false);
        }

        protected override string GetMessage()
        {
            return "S_Views_VerifyBramerenLabPrintersConnectedViewStep_Message";
        }

        protected override IEnumerable<NextOperationItem> GetNextOperationItems()
        {
            yield return new NextOperationItem("S_Texts_OK", Confirm);
        }

        void Confirm()
        {
            ViewNavigator.ActivateNextView();
        }

        int GetNumberOfConnectedAndSupportedPrinters()
        {
            // All printer types are requested, and the filter below narrows the result.
            var printers = IxvonoHelper.GetPrinters(IxvonoPrinterType.All);
            // Only connected printers marked as Brameren Lab activation printers count.
            return printers.Count(x => x.IsBramerenLabActivationPrinter);
        }

        void RefreshPrinters()
        {
            // When none is counted the step stays and shows a localized message; otherwise startup
            // moves on.
            if (GetNumberOfConnectedAndSupportedPrinters() == 0)
            {
                var message = ViewNavigator.ViewState.LocManager.GetString("S_Views_VerifyBramerenLabPrintersConnectedViewStep_NoSupportedPrinterdConnected");
                ViewUtils.ShowMessage(View, message);
                return;
            }

            ViewNavigator.ActivateNextView();
        }
    }
}
