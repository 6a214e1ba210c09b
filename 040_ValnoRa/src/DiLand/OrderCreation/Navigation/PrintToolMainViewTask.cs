namespace ValnoRa.DiLand.OrderCreation.Navigation
{
    using OrderCreation.Navigation.ViewSteps;
    using OrderCreation.Navigation.ViewTasks;

    /// <summary>
    /// Rappresenta il task iniziale del flusso di creazione di un ordine di print trough the web / tool.
    /// </summary>
    public class PrintToolMainViewTask : OrderViewTask
    {
        /// <summary>
        /// Gets the new view steps to be added to the ones returned by execution of the base task.
        /// </summary>
        /// <param name="add">
        /// Delegate to invoke to add a new view step.
        /// </param>
        public override void AddViewSteps(System.Action<Base.WindowsApp.Navigation.ViewStep<OrderViewState>> add)
        {
            // Resets the order.
            add(new OrderResettingViewStep());

            // Performs a dummy step.
            add(new DummyViewStep());

            // Clears the navigation history.
            add(new ClearHistoryViewStep());

            // Inzializza una nuova vendita
            add(new InitializeOrderViewStep());

            // Skip to print the product.
            add(new SelectProductViewStep(SelectProductMode.SkipPrintsProduct, true));
        }

        /// <summary>
        /// Gets the task to be executed once the execution of this one is complete.
        /// </summary>
        /// <returns>
        /// A new <see cref="PrintToolMainViewTask"/>, so that the flow starts over.
        /// </returns>
        public override Base.WindowsApp.Navigation.ViewTask<OrderViewState> GetNextViewTask()
        {
            // Returning a fresh task rather than null makes the flow loop forever: once the
            // product selection completes, the order is reset, history cleared and a new sale
            // started again. Returning null or another task would change what the station shows
            // after each sale.
            return new PrintToolMainViewTask();
        }
    }
}
