/*
 * A final message step that is displayed only when the licensed features mark the installation as
 * demo, and that shows the not-available-in-demo text key.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class CheckForDemoViewStep : FinalMessageViewStep
    {
        protected override Boolean Display()
        {
            return DiLandApp.Core.LicensedFeatures.Demo;
        }

        protected override String GetMessage()
        {
            return "S_Texts_NotAvailableInDemoMode";
        }
    }
}
