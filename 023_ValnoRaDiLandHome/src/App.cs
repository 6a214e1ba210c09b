/*
 * WPF application class whose startup hands the command-line arguments to a new DiLandAppCore
 * built around this application.
 */
namespace ValnoRa.DiLand.Home
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Interop;

    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
    using ValnoRa.DiLand.OrderCreation.Views;
    using ValnoRa.DiLand.WindowsApp;


    public partial class App : Application
    {
        public App()
        {
            new HwndSource(new HwndSourceParameters());
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Runs after base.OnStartup, so the Startup event has already been raised; e.Args
            // holds the command-line arguments.
            new DiLandAppCore(this).Start(e.Args);
        }
    }
}
