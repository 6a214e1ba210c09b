using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Checks the output profile channels again, so that the product lists of the new order hide
    /// the products whose channel cannot print now.
    /// </summary>
    internal class HideProductsViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            OutputProfileMonitor.VerifyOutputProfileChannels();
        }
    }
}
