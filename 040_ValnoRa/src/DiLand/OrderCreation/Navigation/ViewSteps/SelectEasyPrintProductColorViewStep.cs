/*
 * Offers one option per colour of the easy-print gadget, each with an additional price of 0.
 * Selecting an option stores the colour name in the view state and moves to the next view. Icon
 * and preview are built inside a lambda, so they read the graphics choice held in the view state
 * when the lambda runs.
 */
using System.Collections.Generic;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectEasyPrintProductColorViewStep : SelectEasyPrintProductOptionViewStep
    {
        public SelectEasyPrintProductColorViewStep()
        {
            Title = "S_Views_SelectProductColor_Title";
        }

        protected override IEnumerable<EasyPrintProductOption> GetOptions(Com.Calmelio.Gadget gadget)
        {
            foreach (var color in gadget.Colori)
            {
                // A per-iteration copy that the lambda below captures.
                var valueToUse = color;
                // The preview pairs this colour with the graphics already stored in the view
                // state.
                yield return new EasyPrintProductOption(valueToUse, 0, loadImages =>
                {
                    return new ButtonContentContext
                    {
                        Icon = GetDefaultIcon(gadget.Nome, valueToUse),
                        PreviewControl = GetPreviewControl(gadget, valueToUse, ViewNavigator.ViewState.EasyPrintGraphics)
                    };
                });
            }
        }

        protected override void SelectOption(object argument)
        {
            var option = (EasyPrintProductOption)argument;
            ViewNavigator.ViewState.EasyPrintColor = option.Name;
            ViewNavigator.ActivateNextView();
        }

        private System.Windows.Media.ImageSource GetDefaultIcon(string product, string color)
        {
            // Names go from most to least specific, and the first existing file wins, or null: for
            // product P, colour red and graphics G it tries "P-red_G§icon.png", then
            // "P-red§icon.png", then "red§icon.png".
            return GetFirstExistingFileImage(new[]
                                                 {
                                                     product + "-" + color + "_" +ViewNavigator.ViewState.EasyPrintGraphics+ "§icon.png",
                                                     product + "-" + color + "§icon.png",
                                                     color + "§icon.png"
                                                 });
        }
    }
}
