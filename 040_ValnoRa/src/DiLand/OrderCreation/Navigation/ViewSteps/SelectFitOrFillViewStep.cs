/*
 * Offers a choice between filling and fitting images and stores the chosen value in the shared
 * view state before moving to the next view. When the step is passed through, the result is set to
 * fit or fill by product.
 */
using System;
using System.Windows.Media;
using ValnoRa.Base;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectFitOrFillViewStep : SelectOptionViewStep
    {
        public SelectFitOrFillViewStep()
        {
            Title = "S_Views_SelectFitOrFill_Title";
        }

        public override void PassThrough()
        {
            base.PassThrough();
            ViewNavigator.ViewState.FitOrFillResult = SelectFitOrFillResult.FitOrFillByProduct;
        }

        protected override void AddOptions(Action<Option> add)
        {
            add(new Option(new ButtonContentContext("S_Views_SelectFitOrFill_FillImages")
            {
                Icon = GetImageHelper.GetImage("Backgrounds", "FillImagesWarning.png", false)
            }, SelectFitOrFillResult.FillImages));
            add(new Option(new ButtonContentContext("S_Views_SelectFitOrFill_FitImages")
            {
                Icon = GetImageHelper.GetImage("Backgrounds", "FitImagesWarning.png", false)
            }, SelectFitOrFillResult.FitImages));
        }

        protected override bool Display()
        {
            var viewState = ViewNavigator.ViewState;
            // Shown only when the setting is on and a product is chosen whose default channel
            // exists, is not variable and allows changing the mode, and whose frame, if any,
            // allows it too.
            if (DiLandApp.Core.Settings.SelectFitOrFill && (viewState.Product != null))
            {
                if ((viewState.Product != null) && 
                    (viewState.Product.DefaultOutputProfileChannel != null) &&
                    viewState.Product.CanChangeFitOrFill())                    
                {
                    if ((viewState.ProductFrame == null) || viewState.ProductFrame.CanChangeFitOrFill())
                    {
                        if (!viewState.Product.DefaultOutputProfileChannel.IsVariable)
                        {
                            // Displaying the step also records in the view state that the warning
                            // was shown.
                            viewState.FitOrFillImagesWarningDisplayed = true;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        protected override void SelectOption(object argument)
        {
            // The argument is the SelectFitOrFillResult attached to the chosen option, and any
            // other type makes the cast throw.
            ViewNavigator.ViewState.FitOrFillResult = (SelectFitOrFillResult)argument;
            ViewNavigator.ActivateNextView();
        }
    }
}
