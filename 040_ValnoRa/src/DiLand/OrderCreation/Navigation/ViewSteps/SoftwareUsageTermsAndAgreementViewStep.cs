/*
 * Asks once per application version for acceptance of the software usage terms on QuickLab systems
 * with non-empty license content. It is skipped on a first execution. The content field is loaded
 * in Display, so Display must run before GetOrderContent. Accepting stores the version, while
 * refusing quits immediately with no confirmation.
 */
using System;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SoftwareUsageTermsAndAgreementViewStep : OrderViewStep
    {
        private string content = string.Empty;

        public SoftwareUsageTermsAndAgreementViewStep()
        {
            Title = "S_Buttons_SoftwareTermsAndConditions";
            DisplayButtonBar = false;
        }

        protected override bool Display()
        {
            // A first execution never shows these terms, whatever version was accepted before.
            if (DiLandApp.Core.LocalSettings.IsFirstExecution)
                return false;

            if (string.Equals(DiLandApp.Core.LocalSettings.SoftwareVersionAccepted, DiLandApp.Core.Version, StringComparison.OrdinalIgnoreCase))
                return false;

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                content = DiLandApp.Core.GetSoftwareLicenseContent();

                return StringUtils.HasContent(content);
            }

            return false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new AcceptTermsAndAgreementView(content, () =>
            {
                DiLandApp.Core.LocalSettings.SoftwareVersionAccepted = DiLandApp.Core.Version;
                DiLandApp.Core.LocalSettings.Save();
            }, () =>
            {
                DiLandApp.Core.QuitApplication();
            }) { ActivatePreviousViewVisibility = Visibility.Collapsed };
        }
    }
}
