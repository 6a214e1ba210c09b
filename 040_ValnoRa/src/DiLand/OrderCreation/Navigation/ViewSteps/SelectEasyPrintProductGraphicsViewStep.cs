/*
 * Offers one option per graphics entry of the easy-print gadget, priced from the matching entry of
 * PrezziGrafiche. Selecting an option stores both the graphics name and its additional unit price,
 * then moves to the next view. Icons and previews combine each graphic with the colour already
 * stored in the view state.
 */
using System.Collections.Generic;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectEasyPrintProductGraphicsViewStep : SelectEasyPrintProductOptionViewStep
    {
        public SelectEasyPrintProductGraphicsViewStep()
        {
            Title = "S_Views_SelectEasyPrintProductGraphics_Title";
        }

        protected override IEnumerable<EasyPrintProductOption> GetOptions(Com.Calmelio.Gadget gadget)
        {
            foreach (var graphic in gadget.Grafiche)
            {
                var valueToUse = graphic;
                // The price is found by position: IndexOf returns the first match, so duplicate
                // graphic names all take the first one's price.
                yield return new EasyPrintProductOption(valueToUse, gadget.PrezziGrafiche[gadget.Grafiche.IndexOf(graphic)], loadImages =>
                {
                    return new ButtonContentContext
                    {
                        Icon = GetDefaultIcon(gadget.Nome, valueToUse),
                        PreviewControl = GetPreviewControl(gadget, ViewNavigator.ViewState.EasyPrintColor, valueToUse)
                    };
                });
            }
        }

        protected override void SelectOption(object argument)
        {
            var option = (EasyPrintProductOption)argument;
            ViewNavigator.ViewState.EasyPrintGraphics = option.Name;
            // Stored together with the name so the chosen price travels with the choice.
            ViewNavigator.ViewState.EasyPrintGraphicsAdditionalUnitPrice = option.AdditionalUnitPrice;
            ViewNavigator.ActivateNextView();
        }

        private System.Windows.Media.ImageSource GetDefaultIcon(string product, string graphics)
        {
            // Unlike the colour step, the middle fallback drops the colour, so a
            // product-and-graphics icon is used before a bare graphics one.
            return GetFirstExistingFileImage(new[]
                                                 {
                                                     product + "-" + ViewNavigator.ViewState.EasyPrintColor + "_"+ graphics +"§icon.png",
                                                     product + "_"+ graphics+ "§icon.png",
                                                     graphics + "§icon.png"
                                                 });
        }
    }
}
