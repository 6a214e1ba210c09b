/*
 * Declares an order view task whose AddViewSteps passes nothing to the add callback, so it
 * contributes no steps.
 */
using System;
using System.Windows.Controls;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
	public class AddCompositionViewTask : OrderViewTask
	{
		public override void AddViewSteps (Action<ViewStep<OrderViewState>> add)
		{
		}
	}
}
