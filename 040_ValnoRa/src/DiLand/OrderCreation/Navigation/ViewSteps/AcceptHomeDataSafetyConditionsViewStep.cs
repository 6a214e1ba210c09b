/*
 * Supplies the account data-safety page address to the shared web-page acceptance step, whose
 * Display is false when that address is empty.
 */
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AcceptHomeDataSafetyConditionsViewStep : AcceptWebPageConditionsViewStep
    {
        protected override string GetUrl()
        {
            return DiLandApp.Core.AccountAndCustomerInformation.AccountDataSafetyUrl;

        }
    }
}
