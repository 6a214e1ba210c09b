/*
 * Relay step that clears the view navigator's history each time it runs.
 */
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ClearHistoryViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            ViewNavigator.ClearHistory();
        }
    }
}
