/*
 * Supplies the account terms-and-agreements page address to the shared web-page acceptance step;
 * an empty address makes that step's Display false.
 */
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AcceptHomeTermsAndAgreementsConditionsViewStep : AcceptWebPageConditionsViewStep
    {
        protected override string GetUrl()
        {
            return DiLandApp.Core.AccountAndCustomerInformation.AccountTermsAndAgreementsUrl;
        }
    }
}
