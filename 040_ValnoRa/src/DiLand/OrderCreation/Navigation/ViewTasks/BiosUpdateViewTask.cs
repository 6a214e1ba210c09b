/*
 * Defines the view task for a BIOS update. The order of the add calls sets the step order, so the
 * reboot step is added after the update step.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
    using System;

    public class BiosUpdateViewTask : OrderViewTask
    {
        #region Methods (3) 

        // Public Methods (3) 

        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new PerformBiosUpdateViewStep(true));
            add(new RebootAfterBiosUpdateViewStep());
        }

        #endregion Methods 
    }
}
