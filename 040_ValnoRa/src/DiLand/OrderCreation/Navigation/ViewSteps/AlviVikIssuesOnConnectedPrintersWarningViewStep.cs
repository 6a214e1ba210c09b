using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Shows a warning if there aren't printers connected
    /// </summary>
    class AlviVikIssuesOnConnectedPrintersWarningViewStep : AlviVikContinueOrCancelWarningViewStep
    {
        protected override bool Display()
        {
            // Shown only on a AlviVik system whose printer registry currently holds no printers at
            // all.
            return WindowsApp.DiLandApp.Core.SystemSettings.IsAlviVik && PrinterQueuePrinterRegistry.Instance.Printers.Count == 0;
        }

        protected override string GetMessage()
        {
            return "S_Views_AlviVikIssuesOnConnectedPrintersWarning_Message";
        }
    }
}
