/*
 * Shows a one-time warning telling the customer whether images will be filled or fitted; the
 * button bar is shown and the common operations are hidden. Display returns true at most once per
 * view state: the setting must be on and no frame chosen. The product needs a default output
 * profile channel that is not effectively variable. The image and message pick the fill variant
 * when the product applies crop by default, the fit variant otherwise.
 */
using System.Timers;
using System.Windows;
using System.Windows.Media.Imaging;

using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;


namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class FitOrFillImagesWarningViewStep : NextOperationViewStep
    {
        
        public FitOrFillImagesWarningViewStep()
        {
            this.Title = "S_Views_FitOrFillImagesWarning_Title";
            this.DisplayButtonBar = true;
        }

        protected override bool ShowCommonOperations
        {
            get { return false; }
        }

        protected override bool Display()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            if (DiLandApp.Core.Settings.DisplayFitOrFillImagesWarning && !viewState.FitOrFillImagesWarningDisplayed && viewState.Product != null && viewState.Product.DefaultOutputProfileChannel != null && viewState.ProductFrame == null && !viewState.Product.DefaultOutputProfileChannel.IsEffectiveVariable)
            {
                // The flag is set inside Display itself, so any later Display for the same view
                // state returns false even when every other condition still holds.
                viewState.FitOrFillImagesWarningDisplayed = true;
                return true;
            }
            return false;
        }

        protected override System.Windows.Media.Imaging.BitmapSource GetImage()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            // Product is not null-checked here; GetImage and GetMessage rely on the Display check
            // having passed.
            if (viewState.Product.ApplyCropByDefault)
            {
                return GetImageHelper.GetImage("Backgrounds", "FillImagesWarning.png");
            }
            else
            {
                return GetImageHelper.GetImage("Backgrounds", "FitImagesWarning.png");
            }
        }

        protected override string GetMessage()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            if (viewState.Product.ApplyCropByDefault)
            {
                return "S_Views_FitOrFillImagesWarning_Message";
            }
            else
            {
                return "S_Views_FitImagesWarning_Message";
            }
        }
    }
}
