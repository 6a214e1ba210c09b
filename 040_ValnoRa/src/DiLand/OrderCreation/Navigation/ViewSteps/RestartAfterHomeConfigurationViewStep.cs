/*
 * Display is true only when a new session finds no products at all, so the restart step appears
 * only on a setup without products.
 */
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class RestartAfterHomeConfigurationViewStep : RestartAfterConfigurationViewStep
    {
        protected override bool Display()
        {
            return DomainHelper.GetAllProducts(new DevExpress.Xpo.Session()).Count == 0;
        }
    }
}
