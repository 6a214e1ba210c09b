/*
 * Lists the Flexy themes of the product's DalvoVik workflow, each with its image file as icon, and
 * stores the chosen theme in the view state. It is shown only when no QuickBook theme is set, the
 * product's flexy layout mode is DalvoVikFlexy, and the workflow exists with at least one theme.
 */
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectDalvoVikFlexyThemeViewStep : SelectOptionViewStep
    {
        public SelectDalvoVikFlexyThemeViewStep()
        {
            this.Title = "S_Views_SelectDalvoVikFlexyTheme_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            OrderViewState state = this.ViewNavigator.ViewState;
            DalvoVikReader repository = DiLandRepository.Current.DalvoVik;
            Product product = state.Product;

            LanrenexWorkflow workflow = product.GetDalvoVikWorkflow();
            foreach (LanrenexFlexyTheme item in workflow.GetFlexyThemes())
            {
                add(new Option(new ButtonContentContext
                {
                    Title = item.DescriptionShort,
                    Icon = ImagingUtils.GetBitmapImageOrNull(repository.GetFile(item.Image).FullName)
                }, item));
            }
        }

        protected override bool Display()
        {
            Product product = this.ViewNavigator.ViewState.Product;
            // A QuickBook theme already in the state takes precedence, so this step is skipped
            // even for DalvoVikFlexy products.
            if (this.ViewNavigator.ViewState.QuickBookTheme == null
                && product.GetProductFlexyLayoutMode() == ProductFlexyLayoutMode.DalvoVikFlexy)
            {
                LanrenexWorkflow workflow = product.GetDalvoVikWorkflow();
                return workflow != null && workflow.GetFlexyThemes().Count > 0;
            }
            else
            {
                return false;
            }
        }

        protected override void SelectOption(object argument)
        {
            this.ViewNavigator.ViewState.LanrenexFlexyTheme = (LanrenexFlexyTheme)argument;
            // The graphic is reset so that a graphic from the earlier theme is not kept; the Flexy
            // graphic step then lists the new theme's graphics.
            this.ViewNavigator.ViewState.LanrenexFlexyGraphic = null;
            this.ViewNavigator.ActivateNextView();
        }
    }
}
