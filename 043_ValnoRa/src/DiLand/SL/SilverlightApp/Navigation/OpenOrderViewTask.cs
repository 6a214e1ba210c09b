/*
 * Defines the navigation task that opens an existing order. Its steps first reset the order state
 * and then load the order from the directory name given to the constructor. When these steps are
 * done, navigation moves on to the task that completes the order.
 */
using System;
using System.Windows;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation
{
    public class OpenOrderViewTask : OrderViewTask
    {
        #region Constructors (1) 

        public OpenOrderViewTask(string orderDirectoryName)
        {
            this.orderDirectoryName = orderDirectoryName;
        }

        #endregion Constructors

        #region Methods (2) 


        // Public Methods (2) 

        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {

            add(new OrderResettingViewStep());

           

            // The load step is added after the reset step, so loading starts from the reset state
            // and not from leftovers of the previous order.
            add(new LoadOrderViewStep(this.orderDirectoryName));

            

            
        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return new CompleteOrderViewTask();
        }

        #endregion Methods

        private string orderDirectoryName;
    }
}
