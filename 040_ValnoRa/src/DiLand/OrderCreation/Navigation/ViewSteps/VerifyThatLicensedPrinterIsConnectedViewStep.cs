/*
 * Reuses ConnectPrinterToLicenseViewStep, passing only true to its constructor, and adds no
 * behaviour of its own.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class VerifyThatLicensedPrinterIsConnectedViewStep : ConnectPrinterToLicenseViewStep
    {
        public VerifyThatLicensedPrinterIsConnectedViewStep()
            : base(true)
        {            
        }
    }
}
