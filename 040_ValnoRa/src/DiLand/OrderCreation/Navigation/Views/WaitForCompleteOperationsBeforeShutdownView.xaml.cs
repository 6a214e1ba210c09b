/*
 * Shown while the app waits for pending operations to finish before shutting down. It starts and
 * wakes the order uploader, then checks every 15 seconds and shuts the app down once no operations
 * remain. The ShutdownNow command shuts down at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public partial class WaitForCompleteOperationsBeforeShutdownView
		: UserControl
	{
		private readonly CommandRegistry commandRegistry;
		private System.Windows.Threading.DispatcherTimer timer;

		public WaitForCompleteOperationsBeforeShutdownView()
		{
			InitializeComponent();
			commandRegistry =
				new CommandRegistry(this);
			commandRegistry.Register("ShutdownNow", ShutdownNow);
			timer =
				new System.Windows.Threading.DispatcherTimer();
			timer.Interval = TimeSpan.FromSeconds(15);
			timer.Start();
			timer.Tick += WhenTimerTick;
			// Stopping the timer on unload keeps later ticks from shutting the app down after the
			// view is gone.
			Unloaded += WhenUnloaded;
			DiLandApp.Core.OrderUploader.Start();
			DiLandApp.Core.OrderUploader.WakeUp();
		}

		private void ShutdownNow()
		{
			DiLandApp.Core.Shutdown();
		}

		private void WhenTimerTick(object sender, EventArgs e)
		{
			if (DomainHelper.ThereArePendingOperations() == false)
			{
				// The timer is stopped before Shutdown so that no further tick calls it a second
				// time.
				timer.Stop();
				DiLandApp.Core.Shutdown();
			}
		}

		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			timer.Stop();
		}
	}
}
