/*
 * Tracks the dispatcher operations queued for one element so that the ones not yet run can be
 * cancelled when the element unloads. BeginInvoke queues work on the element's dispatcher and
 * records each operation under a lock. AbortPendingOperations aborts those still pending and
 * clears the list, and the Unloaded handler calls it. Operations that have already finished stay
 * in the list until the next abort.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Action = System.Action;

namespace ValnoRa.DiLand.WindowsApp.Components
{
    public class DispatcherViewManager
    {
        #region Constructors

        public DispatcherViewManager(FrameworkElement element)
        {
            dispatcher = element.Dispatcher;
            this.element = element;

            this.element.Loaded += WhenLoaded;
            this.element.Unloaded += WhenUnloaded;
        }

        #endregion

        #region Public methods

        public void AbortPendingOperations()
        {
            lock (operationsSyncObject)
            {
                foreach (var operation in operations)
                {
                    if (operation.Status == DispatcherOperationStatus.Pending)
                    {
                        // Only pending operations can be aborted; ones that are running or
                        // completed are left as they are and simply dropped from the list.
                        operation.Abort();
                    }
                }

                operations.Clear();
            }
        }

        public void BeginInvoke(Action action)
        {
            // The default priority is Background, so queued work runs after input and rendering
            // work on the dispatcher.
            BeginInvoke(beginInvokeDefaultPriority, action);
        }

        public void BeginInvoke(DispatcherPriority priority, Action action)
        {
            DispatcherOperation operation;

            lock (operationsSyncObject)
            {
                // Queuing and recording happen under the same lock, so an abort running at the
                // same time cannot miss an operation queued in between.
                operation = dispatcher.BeginInvoke(new Action(action.Invoke), priority);
                operations.Add(operation);
            }
        }

        #endregion

        #region Private fields

        private readonly DispatcherPriority beginInvokeDefaultPriority = DispatcherPriority.Background;
        private readonly Dispatcher dispatcher;
        private readonly FrameworkElement element;
        private readonly ICollection<DispatcherOperation> operations = new List<DispatcherOperation>();
        private readonly object operationsSyncObject = new object();

        #endregion

        #region Private methods

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            AbortPendingOperations();
        }

        #endregion
    }
}
