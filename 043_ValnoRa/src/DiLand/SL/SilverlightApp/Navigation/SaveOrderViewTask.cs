/*
 * Defines a navigation task with one saving step, after which navigation continues with a task for
 * a new order.
 */
using System;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation
{
    public class SaveOrderViewTask : OrderViewTask
    {
        #region Methods (2)

        // Public Methods (2) 

        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new SavingOrderViewStep());
        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return new NewOrderViewTask();
        }

        #endregion Methods
    }
}
