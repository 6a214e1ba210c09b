/*
 * Lists, in order, the steps run when the application starts. They go from installation and
 * start-up through resetting the order, activation checks, the hardware key, envelopes and
 * services, and end with rendering pending orders. After that, navigation hands over to a
 * new-order task.
 */
using System;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation
{
    public class StartingApplicationViewTask : OrderViewTask
    {
        #region Methods (2) 


        // Public Methods (2) 


        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            add(new InstallApplicationViewStep());

            add(new StartingApplicationViewStep());

            add(new OrderResettingViewStep());

            add(new VerifyApplicationActivationViewStep());

            add(new ChooseDemoOrApplicationActivationModeViewStep());

            // The activation check is added a second time, after the demo-or-activation choice, so
            // the state is checked both before and after that choice; removing either call drops
            // one of the two checks.
            add(new VerifyApplicationActivationViewStep());

            add(new ConnectHardwareKeyViewStep());

            add(new OrderEnvelopesViewStep());

            add(new StartingServicesViewStep());

            add(new RenderPendingOrdersViewStep());

        }

        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            return new NewOrderViewTask();
        }

        #endregion Methods
    }
}
