/*
 * Relay step whose OnExecute override does no work at all.
 */
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ClosingApplicationViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {

        }
    }
}
