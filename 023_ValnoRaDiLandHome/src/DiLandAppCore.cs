/*
 * Configures the shared DiLand application core for the Home variant. It sets a single-instance
 * name and a bordered main window, turns off disc locking and timeout in the normal flow, and
 * supplies a default application name. The main view is a kiosk view built from Home-specific
 * application and main view tasks, a null third argument and a fresh order view state.
 */
namespace ValnoRa.DiLand.Home
{
    using System.Windows;

    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
    using ValnoRa.DiLand.OrderCreation.Views;
    using ValnoRa.DiLand.WindowsApp;

    internal class DiLandAppCore : DiLandAppCoreBase
    {
        public DiLandAppCore(Application application) : base(application)
        {
            // The Global\ prefix is the Windows convention for a name visible across all sessions.
            this.SingleInstanceUniqueName = @"Global\ValnoRa.DiLand.Home";
        }

        public override bool SupportsDiscLockingInNormalFlow
        {
            get
            {
                return false;
            }
        }

        public override FrameworkElement GetMainView()
        {
            // A new state is created on each call, so every main view gets its own order state.
            var viewState = new OrderViewState();

            return new DiLandKioskMainView(new DiLandHomeApplicationViewTask(), new DiLandHomeMainViewTask(), null, viewState);
        }

        public override bool ShowMainWindowBorder()
        {
            return true;
        }

        public override bool SupportsTimeoutInNormalFlow()
        {
            return false;
        }

        protected override string GetDefaultApplicationName()
        {
            return "DiLand Home";
        }
    }
}
