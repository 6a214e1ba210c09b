namespace ValnoRa.DiLand.OrderCreation.Views
{
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

    /// <summary>
    /// The main view of a kiosk program: it runs the application task (start-up, activation,
    /// updates) whose last step opens the order flow of normalFlowViewTask; controlPanelViewTask,
    /// when given, is the task of the control panel.
    /// </summary>
    public class DiLandKioskMainView : OrderCreationView
    {
        public DiLandKioskMainView(OrderViewTask applicationViewTask, OrderViewTask normalFlowViewTask, OrderViewTask controlPanelViewTask, OrderViewState viewState)
            : base(applicationViewTask, SetTasks(viewState, normalFlowViewTask, controlPanelViewTask))
        {
        }

        private static OrderViewState SetTasks(OrderViewState viewState, OrderViewTask normalFlowViewTask, OrderViewTask controlPanelViewTask)
        {
            viewState.NormalFlowViewTask = normalFlowViewTask;
            viewState.ControlPanelViewTask = controlPanelViewTask;
            return viewState;
        }
    }
}
