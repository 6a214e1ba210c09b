/*
 * Shows the Lanrenex photo editing view when its setting is on, and reports a long initialization.
 * Passing through runs the base behaviour first and then labels this as step 4 with its own
 * description key.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class LanrenexEditPhotosViewStep : OrderViewStep
    {
        #region Costruttori

        public LanrenexEditPhotosViewStep()
        {
            Title = "S_Views_SelectPhotos_Title";
        }

        #endregion
        #region Proprietà

        public override bool HasLongInitialization
        {
            get { return true; }
        }

        #endregion

        #region Metodi

        public override void PassThrough()
        {
            base.PassThrough();
            // Shares step number 4 with the change-photos step, while photo selection uses 3, so
            // the indicator stays at 4 for either editing step.
            ViewNavigator.ViewState.StepNumber = 4;
            ViewNavigator.ViewState.StepDescription = "S_Lanrenex_personalizzazioneOrdine";
        }

        protected override Boolean Display()
        {
            return DiLandApp.Core.SystemSettings.SupportsLanrenexEditPhotos;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new LanrenexEditPhotosView();
        }

        #endregion
    }
}
