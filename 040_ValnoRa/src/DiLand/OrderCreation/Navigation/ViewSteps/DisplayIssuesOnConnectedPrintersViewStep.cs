/*
 * Shows a printer-issues page without the button bar. The static HasToDisplay gate combines the
 * AlviVik check, the settings switch and demo licensing. Display then asks DomainHelper whether
 * any connected printer has issues. A step built with force skips all of these checks.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class DisplayIssuesOnConnectedPrintersViewStep : OrderViewStep
    {
        /// <summary>
        /// When true, the page is shown regardless of settings, licensing or printer state.
        /// </summary>
        private readonly bool force;

        public DisplayIssuesOnConnectedPrintersViewStep(bool force = false)
        {
            DisplayButtonBar = false;
            this.force = force;
        }

        /// <summary>
        /// Printer checks are off on AlviVik, in demo mode or when disabled in settings.
        /// </summary>
        public static bool HasToDisplay()
        {
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                return false;
            }

            if (!DiLandApp.Core.Settings.VerifyIssuesOnConnectedPrinters)
            {
                return false;
            }

            if (DiLandApp.Core.LicensedFeatures.Demo)
            {
                return false;
            }

            return true;
        }

        protected override bool Display()
        {
            if (force)
            {
                return true;
            }

            if (!HasToDisplay())
            {
                return false;
            }
            // Reached only when checks are enabled, so a kiosk with the checks off never queries
            // the printers.
            return DomainHelper.ThereAreIssuesOnConnectedPrinters();
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new IssuesOnConnectedPrintersView();
        }
    }
}
