/*
 * Ends a kiosk order without cancelling it. It adds a receipt-printing step, stops order workers,
 * resets the order and shows the message given at construction. It then returns
 * ViewState.NormalFlowViewTask as the next task. The message is passed to FinalMessageViewStep as
 * it was received.
 */
#region

using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    internal class ResetAndRestartKioskOrderViewTask : OrderViewTask
    {
        private readonly string finalMessage;

        public ResetAndRestartKioskOrderViewTask(string finalMessage)
        {
            this.finalMessage = finalMessage;
        }

        public override void AddViewSteps(System.Action<ViewStep<OrderViewState>> add)
        {
            add(new PrintReceiptForStripeCashViewStep());
            add(new StoppingOrderWorkersViewStep());
            add(new OrderResettingViewStep());
            add(new FinalMessageViewStep(finalMessage));
        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return ViewState.NormalFlowViewTask;
        }
    }
}
