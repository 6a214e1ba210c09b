/*
 * A relay job step that runs WebBrowserUtils.ClearCache when it executes and shows no content of
 * its own.
 */
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class DeletingAllCookiesViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            WebBrowserUtils.ClearCache();
        }
    }
}
