/*
 * Decides whether the biometric result page appears in the order flow, and supplies its view. For
 * a passport photo product, the page is forced whenever bio steps are on and any stored result has
 * a failed check. Otherwise it is hidden when the product turns off the validation report, and in
 * the remaining case it follows ShowBioViewSteps.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    public class BioResultViewStep : OrderViewStep
    {
        public BioResultViewStep()
        {
            Title = "S_Views_BioResult_Title";
        }

        protected override bool Display()
        {
            var state = ViewNavigator.ViewState;
            var product = state.Product as IPassportPhotoProduct;
            if (product == null)
            {
                return false;
            }
            if (state.ShowBioViewSteps)
            {
                var items = state.BioResult.Keys.Distinct().ToList();
                // A single failing check on any photo overrides the product's
                // DisplayValidationReport setting below.
                if (items
                    .Any(x => BioHelper.GetBioResult(x, state).Any(y => !y.Passed))
                    )
                {
                    return true;
                }
            }

            if (product != null && !product.DisplayValidationReport)
            {
                return false;
            }

            return state.ShowBioViewSteps;
        }

        protected override System.Windows.FrameworkElement GetOrderContent()
        {
            return new BioResultView();
        }
    }
}
