/*
 * Shows the order summary view; the constructor sets the title and the buttons and summaries for
 * each system type. Operator-run systems hide the next button. On two of those types with French
 * UI, a phrase about pressing "suivant" is cut from the localized title. LanleDor support hides
 * next and turns on the KIS summary. The DradaRix check runs last, so its visible next button
 * wins. Display skips the step when saving for later, in order kiosk mode, after a dry-lab edit
 * confirmation, or when the summary setting is off.
 */
using static ValnoRa.Base.Lang;
using System;
using System.Windows;

using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class OrderSummaryViewStep : OrderViewStep
    {
        private bool displayCommands = true;

        public OrderSummaryViewStep(bool displayCommands = true)
        {
            this.Title = "S_Views_OrderSummary_Title";
            this.ForceHideSelectOtherSocialNetworkAlbumViewButton = false;
            this.displayCommands = displayCommands;

            if (DiLandApp.Core.SystemSettings.UsedByOperator)
            {
                ForceHideActivateNextViewButton = true;
                if (DiLandApp.Core.SystemSettings.IsPrintToolOrBramerenLab || DiLandApp.Core.SystemSettings.IsPhotoBookPlusD)
                {
                    if (String.Equals(LocManager.CurrentLanguage, "fr", StringComparison.OrdinalIgnoreCase))
                    {
                        // Title becomes the localized text instead of its key; if the phrase is
                        // absent, Replace leaves the text unchanged.
                        Title = LocManager.GetString(Title).Replace("et appuyez sur \"suivant\"", string.Empty);
                    }
                }
            }

            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                ForceHideActivateNextViewButton = true;
                ShowKisOrderSummary = true;
            }

            // This check comes after the operator and LanleDor blocks, so on a DradaRix client it
            // overrides any earlier hiding of the next button.
            if (DiLandApp.Core.SystemSettings.IsDradaRixClient)
            {
                // necessario implementare un ODL al termine della prepstampa della composition
                // per consentire l'utlizzo di QS
                ForceHideActivateNextViewButton = false;
            }
        }
        
        public override void PassThrough()
        {
            base.PassThrough();
            // necessario per assicurare che spedito sia anche il barcode
            this.ViewNavigator.ViewState.StepNumber = 5;
            this.ViewNavigator.ViewState.StepDescription = "S_Lanrenex_confermaOrdine";
        }


        protected override bool Display()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            if (viewState.IsSavingForLater)
            {
                return false;
            }
            if (DiLandApp.Core.Settings.KioskMode == ValnoRa.DiLand.WindowsApp.KioskMode.Order)
            {
                return false;
            }
            if (ViewNavigator.ViewState.IsConfirmedFromDryLabEditPhotos)
            {
                return false;
            }
            return DiLandApp.Core.Settings.DisplayOrderSummary;
        }

        protected override FrameworkElement GetOrderContent()
        {
            // The displayCommands value captured in the constructor decides what the new view
            // shows; a fresh view is built on each call.
            return new OrderSummaryView(this.displayCommands);
        }
    }
}
