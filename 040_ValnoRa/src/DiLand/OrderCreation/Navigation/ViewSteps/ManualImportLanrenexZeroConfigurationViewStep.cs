/*
 * Offers a one-time manual import of configuration from a fixed folder on the Windows drive. The
 * offer is made only when the import strategy is Manual, the stored status is still Unverified and
 * the folder exists. Either answer writes a new status through its own unit of work before
 * anything else happens. A No answer then moves on at once. A Yes answer shows a wait display,
 * runs the import job on a thread-pool thread, and goes back to the UI thread to move on.
 */
using static ValnoRa.Base.Lang;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class ManualImportLanrenexZeroConfigurationViewStep : OrderViewStep
    {
        public ManualImportLanrenexZeroConfigurationViewStep()
        {
            Title = string.Empty;
        }

        protected override bool Display()
        {
            if (DiLandApp.Core.SystemSettings.ImportLanrenexZeroConfigurationStrategy != ImportLanrenexZeroConfigurationStrategy.Manual) return false;
            // Once OnYes or OnNo changes the status away from Unverified, this step is never shown
            // again.
            return Settings.GetSettings(null).LanrenexZeroConfigurationStatus == LanrenexZeroConfigurationStatus.Unverified && GetLanrenexZeroConfigDir().Exists;
        }

        protected override FrameworkElement GetOrderContent()
        {
            string message = LocManager.GetString("S_Views_ImportLanrenexZeroConfiguration_Message");
            // Both OnYes and OnNo receive the owner element, which they use to find the navigator.
            return new ConfirmationView(message, true, OnYes, OnNo);
        }

        /// <summary>
        /// Builds the folder from the root of the Windows folder path. For example, with Windows in
        /// "C:\Windows" the root is "C:\" and the result is "C:\zero\config". Display and OnYes
        /// each build a fresh instance, so both read the folder's current state.
        /// </summary>
        private DirectoryInfoEx GetLanrenexZeroConfigDir()
        {
            string root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            var result = Path.Combine(root, "zero", "config");
            return new DirectoryInfoEx(result);
        }

        private void OnNo(DependencyObject owner)
        {
            // A separate unit of work is used and committed at once, so the choice is saved even
            // if navigation fails afterwards.
            using (UnitOfWork uow = new UnitOfWork())
            {
                Settings.GetSettings(uow).LanrenexZeroConfigurationStatus = LanrenexZeroConfigurationStatus.DoNotImported;
                uow.CommitChanges();
            }

            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(owner);
            viewNavigator.ActivateNextView();
        }

        /// <summary>
        /// The Imported status is committed before the import starts, so a failure part way
        /// through still leaves a recorded choice.
        /// </summary>
        private void OnYes(DependencyObject owner)
        {
            using (UnitOfWork uow = new UnitOfWork())
            {
                Settings.GetSettings(uow).LanrenexZeroConfigurationStatus = LanrenexZeroConfigurationStatus.Imported;
                uow.CommitChanges();
            }
            DirectoryInfoEx dir = GetLanrenexZeroConfigDir();
            ImportDataFromLanrenexZeroJob job = new ImportDataFromLanrenexZeroJob(dir.FullName);
            // The wait display belongs to the order view that contains this step's View, so the
            // view is found by walking up its ancestors.
            IOrderView orderView = WindowsUtils.FindAncestor<IOrderView>(View);
            orderView.DisplayWait();
            WaitCallback method = delegate
                                      {
                                          // The job starts 200 ms after the wait display has been
                                          // requested.
                                          Thread.Sleep(200);
                                          // Any exception from the job is logged and swallowed, so
                                          // the navigator still moves on after a failed import.
                                          try
                                          {
                                              job.Execute();
                                          }
                                          catch (Exception ex)
                                          {
                                              DiLandApp.Core.Logger.Error(ex);
                                          }
                                          // Navigation has to happen on the UI thread, so the
                                          // worker thread marshals it through the view's
                                          // Dispatcher. Invoke blocks the worker until the move is
                                          // done.
                                          View.Dispatcher.Invoke(new Action(delegate
                                                                                     {
                                                                                         ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(owner);
                                                                                         viewNavigator.ActivateNextView();
                                                                                     }));
                                      };
            ThreadPool.QueueUserWorkItem(method);
        }
    }
}
