/*
 * For composition products, offers a preparation mode choice and stores it in the view state
 * before advancing. There is one option, Auto.
 */
using System;

using ValnoRa.Base;
using ValnoRa.Base.WindowsApp;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectPreparationModeViewStep : SelectOptionViewStep
    {
        public SelectPreparationModeViewStep()
        {
            this.Title = "Scegli il tipo di composizione";
        }

        protected override void AddOptions(Action<Option> add)
        {
            add(new Option(new ButtonContentContext("Automatica"), CompositionPreparationMode.Auto));
        }

        protected override bool Display()
        {
            return (base.ViewNavigator.ViewState.Product != null && base.ViewNavigator.ViewState.Product.IsComposition);
        }

        protected override void SelectOption(object argument)
        {
            // The cast needs a CompositionPreparationMode argument; the only option supplies Auto.
            base.ViewNavigator.ViewState.CompositionPreparationMode = (CompositionPreparationMode)argument;
            base.ViewNavigator.ActivateNextView();
        }
    }
}
