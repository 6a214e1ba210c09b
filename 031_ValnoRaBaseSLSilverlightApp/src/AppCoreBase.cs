/*
 * Sets up the application shell around a view that a subclass supplies. The constructor subscribes
 * to the exit and dispatcher exception events, creates the main window, and creates and starts a
 * job scheduler, so it must run before Start. Start maximizes the window when not hosted in a
 * browser, fills it with GetMainView and shows it. On exit the scheduler is stopped. Dispatcher
 * exceptions go through ManageException, which logs them, shows them and decides whether they
 * count as handled.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ValnoRa.Base.SL.SilverlightApp {
    public abstract class AppCoreBase {

        private readonly Application application;

        protected abstract FrameworkElement GetMainView();

        public AppCoreBase(Application application) {
            this.application = application;
            this.application.Exit += WhenApplicationExit;
            this.application.DispatcherUnhandledException += WhenApplicationUnhandledException;
            this.application.MainWindow = new Window();

            DefaultJobScheduler = new Jobs.JobScheduler();
            DefaultJobScheduler.Start();
        }

        public Jobs.JobScheduler DefaultJobScheduler { get; private set; }

        public void Start(IDictionary<string, string> initParams) {
            try {
                if (!System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted) {
                    application.MainWindow.WindowState = WindowState.Maximized;
                }
                application.MainWindow.Content = GetMainView();
                application.MainWindow.Show();
            }
            catch (Exception e) {
                // A failure while building or showing the view is only reported, not rethrown, and
                // the content stays unset if GetMainView throws.
                MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// The result becomes Handled in the dispatcher handler; this version always returns true,
        /// so those exceptions do not propagate further.
        /// </summary>
        protected virtual bool ManageException(Exception ex) {
            // Unimportant, in case the logger has an error as well.
            try {
                Logging.LogManager.GetLogger(this).Error(ex);
            } catch (Exception) { }

            MessageBox.Show(ex.ToString());

            return true;
        }

        private void WhenApplicationExit(object sender, EventArgs e) {
            DefaultJobScheduler.Stop();
        }

        private void WhenApplicationUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            e.Handled = ManageException(e.Exception);
        }

        private void WhenCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            ManageException(e.ExceptionObject as Exception);
        }

    }

}
