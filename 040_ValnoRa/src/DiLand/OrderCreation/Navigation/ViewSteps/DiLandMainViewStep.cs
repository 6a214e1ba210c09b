/*
 * Main kiosk step. Passing through it clears the navigation history, applies display settings and
 * turns on activation checks; its content is a new order creation view.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Views;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class DiLandMainViewStep : DiLandApplicationMainViewStep
    {
        public DiLandMainViewStep()
        {
            ClearHistoryOnPassThrough = true;
        }

        public override void PassThrough()
        {
            base.PassThrough();

            if (DiLandApp.Core.SystemSettings.IsPrintToolOrBramerenLab)
            {
                // This is only ever set to true here; on other systems the view state keeps the
                // value it already has.
                ViewNavigator.ViewState.ShowPrintToolBar = true;
            }

            DomainHelper.ShowNameInInches = DiLandApp.Core.Settings.ProductNameUnitOfMeasure == ProductNameUnitOfMeasure.Inches;

            DiLandApp.Core.CanCheckActivation = true;
        }

        protected override System.Windows.FrameworkElement GetOrderContent()
        {
            // A new view state is built that carries over only these four values from the current
            // one.
            var viewState = new OrderViewState()
            {
                NormalFlowViewTask = ViewNavigator.ViewState.NormalFlowViewTask,
                ControlPanelViewTask = ViewNavigator.ViewState.ControlPanelViewTask,
                Display = ViewNavigator.ViewState.Display,
                SlideshowMonitorId = ViewNavigator.ViewState.SlideshowMonitorId,
            };

            return new OrderCreationView(new KioskServiceViewTask(), viewState);
        }
    }
}
