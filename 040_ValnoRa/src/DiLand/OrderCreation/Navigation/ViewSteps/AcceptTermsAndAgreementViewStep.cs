/*
 * Offers terms-and-agreement acceptance without a button bar, using the view's own content rather
 * than text loaded here.
 */
using System.Windows;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class AcceptTermsAndAgreementViewStep : OrderViewStep
    {
        public AcceptTermsAndAgreementViewStep()
        {
            Title = "S_Views_AcceptTermsAndAgreement_Title";
            DisplayButtonBar = false;
        }

        /// <summary>
        /// The order matters. On QuickLab systems only the QuickLab flag counts, even if
        /// AlwaysDisplayTermsAndAgreement is set.
        /// </summary>
        protected override bool Display()
        {
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                return DiLandApp.Core.Settings.IxvonoQuickLabDisplayTermsAndAgreement;

            if (DiLandApp.Core.SystemSettings.AlwaysDisplayTermsAndAgreement)
                return true;

            return DiLandApp.Core.Settings.DisplayTermsAndAgreement;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new AcceptTermsAndAgreementView();
        }
    }
}
