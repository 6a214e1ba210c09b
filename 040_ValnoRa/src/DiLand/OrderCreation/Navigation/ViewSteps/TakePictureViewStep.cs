/*
 * Order step that shows the camera view for taking a picture under a localized title, and reports
 * that it has a long initialization.
 */
using System.Windows;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class TakePictureViewStep : OrderViewStep
    {
        public TakePictureViewStep()
        {
            Title = "S_Views_TakePicture_Title";
        }

        public override bool HasLongInitialization
        {
            get
            {
                return true;
            }
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new TakePictureView();
        }
    }
}
