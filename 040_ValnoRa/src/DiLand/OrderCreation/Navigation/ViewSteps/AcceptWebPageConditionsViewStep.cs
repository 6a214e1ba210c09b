/*
 * Base for steps that show a web page of conditions to accept, with the back and cancel-order
 * buttons forced hidden. Subclasses supply the address through GetUrl, which is read once by
 * Display and again when the content view is built.
 */
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal abstract class AcceptWebPageConditionsViewStep : OrderViewStep
    {
        public AcceptWebPageConditionsViewStep()
        {
            Title = "S_Views_AcceptTermsAndAgreement_Title"; 
            ForceHideActivatePreviousViewButton = true;
            ForceHideCancelOrderButton=true;
        }

        protected abstract string GetUrl();

        /// <summary>
        /// Display is true only when the address has content according to HasContent.
        /// </summary>
        protected override bool Display()
        {
            return GetUrl().HasContent();
        }

        protected override FrameworkElement GetOrderContent()
        {
            string url = GetUrl();
            return new AcceptWebPageConditionsView(url, true);
        }
    }
}
