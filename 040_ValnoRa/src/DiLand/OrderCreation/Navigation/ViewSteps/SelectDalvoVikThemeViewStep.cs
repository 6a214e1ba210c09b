/*
 * Lists the themes of a DalvoVik graphic calendar product's workflow and stores the chosen theme,
 * clearing any earlier graphic. Each option's icon prefers the image of the theme's first graphic,
 * and falls back to the theme's own image when that file does not exist. It is shown only for
 * DalvoVikGraphicCalendarProduct products whose workflow has at least one theme.
 */
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System;
using System.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class SelectDalvoVikThemeViewStep : SelectOptionViewStep
    {
        public SelectDalvoVikThemeViewStep()
        {
            this.Title = "S_Views_SelectDalvoVikFlexyTheme_Title";
        }

        /// <summary>
        /// Display has already made sure the product is an DalvoVikGraphicCalendarProduct, so the
        /// cast holds.
        /// </summary>
        protected override void AddOptions(Action<Option> add)
        {
            OrderViewState state = this.ViewNavigator.ViewState;
            DalvoVikReader repository = DiLandRepository.Current.DalvoVik;
            DalvoVikGraphicCalendarProduct product = (DalvoVikGraphicCalendarProduct)state.Product;

            LanrenexWorkflow workflow = product.GetDalvoVikWorkflow();
            foreach (LanrenexTheme item in workflow.GetThemes())
            {
                int image = item.Image;
                if(item.Graphics.Count > 0)
                {
                    // FirstOrDefault cannot yield null here, because Count > 0 was just checked.
                    image = item.Graphics.FirstOrDefault().Image;
                }

                // Example: if the first graphic's image file is missing, image reverts to
                // item.Image; a theme with no graphics keeps item.Image either way.
                if (!repository.GetFile(image).Exists)
                {
                    image = item.Image;
                }

                add(new Option(new ButtonContentContext
                {
                    Title = item.DescriptionShort,
                    Icon = ImagingUtils.GetBitmapImageOrNull(repository.GetFile(image).FullName)
                }, item));
            }
        }

        protected override bool Display()
        {
            DalvoVikGraphicCalendarProduct product = this.ViewNavigator.ViewState.Product as DalvoVikGraphicCalendarProduct;
            return product != null && product.GetDalvoVikWorkflow().GetThemes().Count > 0;
        }

        protected override void SelectOption(object argument)
        {
            this.ViewNavigator.ViewState.LanrenexTheme = (LanrenexTheme)argument;
            // Clearing the graphic means SelectDalvoVikGraphicViewStep chooses again from the new
            // theme's graphics.
            this.ViewNavigator.ViewState.LanrenexGraphic = null;
            this.ViewNavigator.ActivateNextView();
        }
    }
}
