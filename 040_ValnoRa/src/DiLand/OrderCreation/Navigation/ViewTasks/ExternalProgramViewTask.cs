/*
 * Contributes one ExternalProgramViewStep built from the constructor's path, then hands off to a
 * CancelOrderViewTask.
 */
using System;

using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks {
    class ExternalProgramViewTask : OrderViewTask {
        private string path;
        public ExternalProgramViewTask(string path) {
            this.path = path;
        }

        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add) {
            add(new ExternalProgramViewStep(path));
        }

        /// <summary>
        /// Whatever the step does, the flow always continues into cancellation with reason
        /// Cancelled, so this task never leads on to completing the order.
        /// </summary>
        public override ViewTask<OrderViewState> GetNextViewTask() {
            return new CancelOrderViewTask(CancelOrderReason.Cancelled);
        }
    }
}
