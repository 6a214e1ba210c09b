/*
 * Closes an order tab in four steps. Order workers are stopped, then the order is cancelled, then
 * the supplied tab is closed, and a null step ends the sequence.
 */
using System;
using System.Windows.Controls;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	public class ClosingTabViewTask : OrderViewTask
	{
		private readonly TabControl tabControl;

		public ClosingTabViewTask(TabControl tabControl)
		{
			this.tabControl = tabControl;
		}

		public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
		{
			add(new StoppingOrderWorkersViewStep());
			add(new OrderCancellingViewStep());
            add(new ClosingTabViewStep(tabControl));
            // Added after ClosingTabViewStep, so it is the last step in the sequence.
            add(new NullViewStep());
		}
	}
}
