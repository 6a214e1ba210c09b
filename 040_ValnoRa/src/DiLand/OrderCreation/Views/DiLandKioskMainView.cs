namespace ValnoRa.DiLand.OrderCreation.Views
{
    using System.Windows;
    using System.Windows.Input;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

    /// <summary>
    /// The main view of a kiosk program: it runs the application task (start-up, activation,
    /// updates) whose last step opens the order flow of normalFlowViewTask; controlPanelViewTask,
    /// when given, is the task of the control panel. The menu commands that the views below raise
    /// (ApplicationCommands.New with a name of MenuCommands) are run here.
    /// </summary>
    public class DiLandKioskMainView : OrderCreationView
    {
        public DiLandKioskMainView(OrderViewTask applicationViewTask, OrderViewTask normalFlowViewTask, OrderViewTask controlPanelViewTask, OrderViewState viewState)
            : base(applicationViewTask, SetTasks(viewState, normalFlowViewTask, controlPanelViewTask))
        {
            // Other names go on up unhandled.
            var binding = new CommandBinding(ApplicationCommands.New);
            binding.CanExecute += (sender, e) => e.Handled = e.CanExecute = MenuCommands.IsHandled(e.Parameter as string);
            binding.Executed += (sender, e) => e.Handled = MenuCommands.Execute(e.Parameter as string, (DependencyObject)e.OriginalSource);
            this.CommandBindings.Add(binding);
        }

        private static OrderViewState SetTasks(OrderViewState viewState, OrderViewTask normalFlowViewTask, OrderViewTask controlPanelViewTask)
        {
            viewState.NormalFlowViewTask = normalFlowViewTask;
            viewState.ControlPanelViewTask = controlPanelViewTask;
            return viewState;
        }
    }
}
