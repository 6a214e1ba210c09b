/*
 * Lets the user choose manual or automatic composition creation for quick book products when the
 * system settings report IsBramerenLab. The choice is stored in the view state. Each mode button
 * is added only if its own setting is enabled, so zero, one or two options can appear.
 */
using System;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectCompositionCreationModeViewStep : SelectOptionViewStep
    {
        public SelectCompositionCreationModeViewStep()
        {
            Title = "S_Views_SelectCompositionCreationMode_Title";
            DisplayButtonBar = true;
            ForceHideActivateNextViewButton = true;
        }

        /// <summary>
        /// Lets SelectOption receive null, which it maps to Auto.
        /// </summary>
        protected override bool SupportsNullArgument
        {
            get
            {
                return true;
            }
        }

        protected override void AddOptions(Action<Option> add)
        {
            if (DiLandApp.Core.Settings.CompositionCreationModeManual)
            {
                add(new Option("CompositionCreationModeManualButtonStyle", CompositionCreationMode.Manual)); 
            }
            
            if (DiLandApp.Core.Settings.CompositionCreationModeAuto)
            {
                add(new Option("CompositionCreationModeAutoButtonStyle", CompositionCreationMode.Auto));    
            }
        }

        protected override bool Display()
        {
            return DiLandApp.Core.SystemSettings.IsBramerenLab && ViewNavigator.ViewState.Product is QuickBookProduct;
        }

        protected override void SelectOption(object argument)
        {
            // A null argument falls back to Auto, so the state still gets a concrete mode before
            // the next view is activated.
            if (argument == null)
            {
                argument = CompositionCreationMode.Auto;
            }
            ViewNavigator.ViewState.CompositionCreationMode = (CompositionCreationMode)argument;
            ViewNavigator.ActivateNextView();
        }
    }
}
