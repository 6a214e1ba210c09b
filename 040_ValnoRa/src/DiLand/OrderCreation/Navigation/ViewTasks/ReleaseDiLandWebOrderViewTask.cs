/*
 * A view task for releasing a DiLand web order. Through the add callback it adds exactly one step,
 * the one that selects a release mode.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
    using System;
    
    class ReleaseDiLandWebOrderViewTask : OrderViewTask
    {
        #region Methods (2) 

        // Public Methods (2) 

        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new SelectDiLandWebOrderReleaseModeViewStep());
        }
                
        #endregion Methods 
    }
}
