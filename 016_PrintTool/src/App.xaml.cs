/*
 * WPF entry point that, on startup, passes the command-line arguments to a DiLandAppCore built
 * around this application.
 */
using System.Windows;
using System.Windows.Interop;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.OrderCreation;

namespace PrintTool
{
    /** @ingroup PrintTool
      @{
    */
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        #region constructors

        public App()
        {
            // Created in the constructor, so it exists before OnStartup runs; the instance is not
            // kept.
            new HwndSource(new HwndSourceParameters());
        }

        #endregion constructors

        #region methods

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Runs after base startup.
            new DiLandAppCore(this).Start(e.Args);
        }

        #endregion methods
    }
}
