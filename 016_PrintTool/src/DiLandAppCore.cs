using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace PrintTool
{
    /// <summary>
    /// DiLand application core
    /// </summary>
    /// 

    /**
       @}
    */

    internal class DiLandAppCore : DiLandAppCoreBase
    {
        #region constructions

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="application">WPF Application</param>
        public DiLandAppCore(System.Windows.Application application)
            : base(application)
        {
        }
        /// <summary>
        /// Disc locking stays off in the normal order flow for this tool.
        /// </summary>
        public override bool SupportsDiscLockingInNormalFlow
        {
            get { return false; }
        }
        #endregion constructions

        /// <summary>
        /// Turns automatic photo enhancement on.
        /// </summary>
        public override bool SupportsLanrenexMaticEnhance
        {
            get { return true; }
        }

        /// <summary>
        /// GetMainView
        /// </summary>
        /// <returns></returns>
        public override FrameworkElement GetMainView()
        {
            var orderViewState = new OrderViewState();

            var viewTask = new PrintToolApplicationViewTask();
            // The third argument is passed as null, and the order view state is created fresh on
            // every call, so each main view gets its own state.
            return new DiLandKioskMainView(viewTask, new PrintToolMainViewTask(), null, orderViewState);
        }

        #region methods

        /// <summary>
        /// Show main window border
        /// </summary>
        /// <returns>true</returns>
        public override bool ShowMainWindowBorder()
        {
            return true;
        }

        /// <summary>
        /// Supports timeout in normal flow
        /// </summary>
        /// <returns>false</returns>
        public override bool SupportsTimeoutInNormalFlow()
        {
            // With false, the normal order flow is never ended by an inactivity timeout.
            return false;
        }

        #endregion methods

        /// <summary>
        /// Get default application name
        /// </summary>
        /// <returns>Default application name</returns>
        protected override string GetDefaultApplicationName()
        {
            // Used as the application name when no other name is configured.
            return "photobook+";
        }
        
    }
}
