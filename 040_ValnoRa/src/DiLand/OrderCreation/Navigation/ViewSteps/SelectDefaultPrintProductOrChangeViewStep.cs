/*
 * Shows the stored default print product and asks the user to confirm, then starts the
 * print-product selection task in one of two modes. The No answer puts the default product into
 * the view state and marks it as in use before starting the task.
 */
using System.Windows;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectDefaultPrintProductOrChangeViewStep : OrderViewStep
    {
        public SelectDefaultPrintProductOrChangeViewStep()
        {
            Title = string.Empty;
            // The step can be left only through the Yes or No answers, because the next-view
            // button is hidden.
            ForceHideActivateNextViewButton = true;
        }

        public override bool HasLongInitialization
        {
            get { return true; }
        }

        protected override FrameworkElement GetOrderContent()
        {
            // The default product is read through the view state's unit of work, so the control
            // works with objects from that session.
            Product product = Settings.GetSettings(ViewNavigator.ViewState.UnitOfWork).DefaultPrintProduct;
            DefaultPrintProductControl control = new DefaultPrintProductControl(product);
            return new ConfirmationView(control, false, OnYes, OnNo);
        }

        private void OnNo(DependencyObject owner)
        {
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(owner);
            // The product and the default-product flag are both set before the task starts, so the
            // task sees them from its first step.
            viewNavigator.ViewState.Product = Settings.GetSettings(ViewNavigator.ViewState.UnitOfWork).
                DefaultPrintProduct;
            viewNavigator.ViewState.IsUsingDefaultPrintProduct = true;
            viewNavigator.StartTask(new SelectPrintProductViewTask(false), false, true);
        }

        private void OnYes(DependencyObject owner)
        {
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(owner);
            // No product is set here, and the task is started with true instead of false.
            viewNavigator.StartTask(new SelectPrintProductViewTask(true), false, true);
        }
    }
}
