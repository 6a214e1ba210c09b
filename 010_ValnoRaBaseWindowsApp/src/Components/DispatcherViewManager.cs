using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace ValnoRa.Base.WindowsApp.Components
{
	/// <summary>
	/// Provide a centralized way of managing Dispatcher calls for a view
	/// </summary>
	public class DispatcherViewManager
	{
		private readonly Dispatcher dispatcher;
		private readonly FrameworkElement element;
		/// <summary>
		/// Background priority runs queued work after input and rendering already queued.
		/// </summary>
		private readonly DispatcherPriority beginInvokeDefaultPriority = DispatcherPriority.Background;
		/// <summary>
		/// Holds every queued operation, finished or not, until AbortPendingOperations empties it.
		/// </summary>
		private readonly ICollection<DispatcherOperation> operations = new List<DispatcherOperation>();
		private readonly object operationsSyncObject = new object();
		public DispatcherViewManager(FrameworkElement element)
		{
			dispatcher = element.Dispatcher;
			this.element = element;
			this.element.Loaded += WhenLoaded;
			this.element.Unloaded += WhenUnloaded;
		}

		/// <summary>
		/// Abort all dispatcher pending operations. Finished or aborted operations remained in queue are removed
		/// </summary>
		public void AbortPendingOperations()
		{
			lock (operationsSyncObject)
			{
				foreach (DispatcherOperation operation in operations)
				{
					// Only pending operations can be aborted; running or finished ones are left as
					// they are.
					if (operation.Status == DispatcherOperationStatus.Pending)
					{
						operation.Abort();
					}
				}
				// Cleaning
				operations.Clear();
			}

		}

		/// <summary>
		/// Aggiunge un'azione al Dispatcher con priorità definita
		/// </summary>
		public void BeginInvoke(Action action)
		{
			BeginInvoke(beginInvokeDefaultPriority, action);
		}

		/// <summary>
		/// Aggiunge un'azione al Dispatcher
		/// </summary>
		public void BeginInvoke(DispatcherPriority priority, Action action)
		{
			lock (operationsSyncObject)
			{
				DispatcherOperation operation = dispatcher.BeginInvoke(action, priority);
				operations.Add(operation);
			}

		}

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
		}

		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			// Queued work is dropped when the view unloads so it does not run against a view that
			// has gone.
			AbortPendingOperations();
		}
	}
}
