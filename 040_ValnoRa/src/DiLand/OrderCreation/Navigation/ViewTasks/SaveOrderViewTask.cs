/*
 * Runs end-user information, photo copying and order line creation, then continues with whatever
 * task the constructor was given.
 */
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    public class SaveOrderViewTask : OrderViewTask
    {
        /// <summary>
        /// Null by default, in which case GetNextViewTask returns null.
        /// </summary>
        private readonly ViewTask<OrderViewState> nextViewTask;

        public SaveOrderViewTask(ViewTask<OrderViewState> nextViewTask = null)
        {
            this.nextViewTask = nextViewTask;
        }

        public override void AddViewSteps(System.Action<ViewStep<OrderViewState>> add)
        {
            add(new EndUserInformationViewStep(false, true));
            add(new CopyPhotosViewStep());
            add(new CreateOrderLinesViewStep(true));
        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return nextViewTask;
        }
    }
}
