/*
 * Presents the graphics of the DalvoVik theme chosen in the view state and stores the selected
 * one. When the theme has exactly two graphics sharing a description, it offers a single option.
 * That option is chosen by the workflow's orientation, comparing the first pages' high-res widths.
 * Otherwise every graphic becomes an option, with its own image as icon or, if that cannot be
 * loaded, its first page's background.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    sealed class SelectDalvoVikGraphicViewStep : SelectOptionViewStep
    {
        public SelectDalvoVikGraphicViewStep()
        {
            this.Title = "S_Views_SelectDalvoVikFlexyGraphic_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            OrderViewState state = this.ViewNavigator.ViewState;
            DalvoVikReader repository = DiLandRepository.Current.DalvoVik;
            LanrenexTheme theme = state.LanrenexTheme;
            Product product = state.Product;

            if (theme.Graphics.Count == 2)
            {
                // Example: two graphics both described "X" give count 1 and take the single-option
                // path; descriptions "X" and "Y" give 2 and fall through to the full list.
                int count = theme.Graphics.Select(x => x.DescriptionShort).Distinct().Count();
                if(count == 1)
                {
                    // Se ho più di una possibilità devo filtrare l'opzione migliore in base all'orientamento del prodotto
                    LanrenexGraphic graphic = theme.Graphics.First();
                    LanrenexWorkflow workflow = product.GetDalvoVikWorkflow();

                    // Only a strictly wider workflow counts as landscape; DimW 300 by DimH 200 is
                    // landscape, while a square 200 by 200 workflow takes the portrait branch.
                    if(workflow.DimW > workflow.DimH)
                    {
                        // Landscape, uso la risoluzione più alta
                        graphic = theme.Graphics.OrderByDescending(x => x.Pages.First().WidthHighRes).First();
                    }
                    else
                    {
                        // Portrait, uso la risoluzione più bassa
                        graphic = theme.Graphics.OrderBy(x => x.Pages.First().WidthHighRes).First();
                    }

                    // The single option carries a title but no icon, unlike options from the full
                    // list.
                    add(new Option(new ButtonContentContext
                    {
                        Title = graphic.DescriptionShort
                    }, graphic));

                    // Returning here skips the general loop, so the user sees exactly one option.
                    return;
                }
            }

            foreach (LanrenexGraphic graphic in theme.Graphics)
            {
                BitmapImage bitmapImage = repository.GetImage(graphic.Image);
                if (bitmapImage == null)
                {
                    // First requires every graphic without a loadable image to have at least one
                    // page.
                    bitmapImage = repository.GetImage(graphic.Pages.First().Background);
                }

                add(new Option(new ButtonContentContext
                {
                    Title = graphic.DescriptionShort,
                    Icon = bitmapImage
                }, graphic));
            }
        }

        protected override bool Display()
        {
            LanrenexTheme theme = this.ViewNavigator.ViewState.LanrenexTheme;
            return theme != null && theme.Graphics.Count > 0;
        }

        protected override void SelectOption(object argument)
        {
            this.ViewNavigator.ViewState.LanrenexGraphic = (LanrenexGraphic)argument;
            this.ViewNavigator.ActivateNextView();
        }
    }
}
