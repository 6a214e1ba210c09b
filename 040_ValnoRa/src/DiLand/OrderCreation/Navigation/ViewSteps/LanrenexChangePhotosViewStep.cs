/*
 * Shows the composition photo editing view when the Lanrenex change-photos setting is on, and
 * reports a long initialization. Passing through runs the base behaviour first and then sets the
 * step indicator and its description key.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class LanrenexChangePhotosViewStep : OrderViewStep
    {
        #region Costruttori

        public LanrenexChangePhotosViewStep()
        {
            Title = "S_Views_EditCompositionPhotos_Title";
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
            // Uses the same step number 4 as the edit-photos step; only the description key
            // differs.
            ViewNavigator.ViewState.StepNumber = 4;
            ViewNavigator.ViewState.StepDescription = "S_Lanrenex_correzioneFoto";
        }

        protected override Boolean Display()
        {
            return DiLandApp.Core.SystemSettings.SupportsLanrenexChangePhotos;
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new EditPhotosView(new EditCompositionPhotosViewController(false), false);
        }

        #endregion
    }
}
