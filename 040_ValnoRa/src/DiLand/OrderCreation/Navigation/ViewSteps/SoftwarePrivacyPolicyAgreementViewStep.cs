/*
 * Asks once per application version for acceptance of the software privacy policy, and only on
 * QuickLab systems where the policy content is non-empty. Display loads that content into a field
 * that GetOrderContent then uses, so Display must run first. Accepting stores the current version
 * in local settings. Refusing asks for confirmation and quits the application on Yes.
 */
using System;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SoftwarePrivacyPolicyAgreementViewStep : OrderViewStep
    {
        /// <summary>
        /// This stays empty until Display loads the policy text on a QuickLab system.
        /// </summary>
        private string content = string.Empty;

        public SoftwarePrivacyPolicyAgreementViewStep()
        {
            Title = "S_Buttons_SoftwarePrivacyPolicy";
            DisplayButtonBar = false;
        }

        protected override bool Display()
        {
            if (string.Equals(DiLandApp.Core.LocalSettings.SoftwarePrivacyPolicyVersionAccepted, DiLandApp.Core.Version, StringComparison.OrdinalIgnoreCase))
                return false;

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                content = DiLandApp.Core.GetSoftwarePrivacyPolicyContent();

                return StringUtils.HasContent(content);
            }

            return false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new AcceptTermsAndAgreementView(content, () =>
            {
                DiLandApp.Core.LocalSettings.SoftwarePrivacyPolicyVersionAccepted = DiLandApp.Core.Version;
                DiLandApp.Core.LocalSettings.Save();
            }, () =>
            {
                // Answering No does nothing, so the policy screen stays up.
                ViewUtils.ShowConfirmationYesNo(View, "S_Messages_RefusePrivacyPolicyConfirmation", result =>
                {
                    if (result == MessageBoxResult.Yes)
                    {
                        DiLandApp.Core.QuitApplication();
                    }
                });
            }) { ActivatePreviousViewVisibility = Visibility.Collapsed };
        }
    }
}
