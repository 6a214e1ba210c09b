/*
 * Offers one option per graphic of the Flexy theme already chosen in the view state. It stores the
 * picked graphic back into the state and moves on. It is shown only when the product supports
 * DalvoVik Flexy graphics and the chosen theme exists and has at least one graphic.
 */
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using System;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectDalvoVikFlexyGraphicViewStep : SelectOptionViewStep
    {
        public SelectDalvoVikFlexyGraphicViewStep()
        {
            this.Title = "S_Views_SelectDalvoVikFlexyGraphic_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            OrderViewState state = this.ViewNavigator.ViewState;
            DalvoVikReader repository = DiLandRepository.Current.DalvoVik;
            LanrenexFlexyTheme theme = this.ViewNavigator.ViewState.LanrenexFlexyTheme;

            foreach (LanrenexFlexyGraphic graphic in theme.Graphics)
            {
                LanrenexFlexyBackground background = graphic.Backgrounds.FirstOrDefault();
                // The icon comes from the graphic's first background; a graphic with no
                // backgrounds still gets an option, with a null icon, instead of being skipped.
                BitmapImage bitmapImage = background != null ? repository.GetImage(background.Image) : null;
                add(new Option(new ButtonContentContext
                {
                    Title = graphic.DescriptionShort,
                    Icon = bitmapImage
                }, graphic));
            }
        }

        protected override bool Display()
        {
            OrderViewState state = this.ViewNavigator.ViewState;
            LanrenexFlexyTheme theme = state.LanrenexFlexyTheme;
            return state.Product.SupportsDalvoVikFlexyGraphics && theme != null && theme.Graphics.Count > 0;
        }

        protected override void SelectOption(object argument)
        {
            // The cast expects the argument to be one of the LanrenexFlexyGraphic objects added in
            // AddOptions.
            this.ViewNavigator.ViewState.LanrenexFlexyGraphic = (LanrenexFlexyGraphic)argument;
            this.ViewNavigator.ActivateNextView();
        }
    }
}
