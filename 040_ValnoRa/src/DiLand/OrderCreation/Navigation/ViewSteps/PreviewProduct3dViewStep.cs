using System.Windows;
using System.Windows.Media.Animation;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.Base.Lang;
using ValnoRa.DiLand.WindowsApp.DiLandApp;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.MediaLoading.SketchFab;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Shows the 3D model preview. The title is literal text, not a resource key.
    /// </summary>
    class PreviewProduct3dViewStep : OrderViewStep
    {
        public PreviewProduct3dViewStep()
        {
            this.Title = "Anteprima del modello 3D";
        }

        public override bool HasLongInitialization
        {
            get { return true; }
        }

        protected override FrameworkElement GetOrderContent()
        {
            return new PreviewProduct3dView();
        }
    }
}
