/*
 * Shows a message and, unless the timeout is TimeSpan.MaxValue, moves the navigator on once that
 * time has passed, either into a given task or to the next view.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ValnoRa.Base.SL.SilverlightApp.Navigation.Navigation;
using System.Windows.Threading;
using ValnoRa.DiLand.SL.SilverlightApp;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
	public class MessageView : UserControl
	{
		private readonly DispatcherTimer
			timer =
			new DispatcherTimer();

		private readonly OrderViewTask
			nextViewTask;

		internal TextBlock
			MessageTextBlock;

		private bool _contentLoaded;

		public MessageView()
		{
			this.InitializeComponent();
			this.Unloaded += this.WhenUnloaded;
		}

		public MessageView(string message, TimeSpan timeout,
			OrderViewTask nextViewTask)
			: this()
		{
			this.MessageTextBlock.Text = message;
			this.nextViewTask = nextViewTask;
			// TimeSpan.MaxValue keeps the message up with no timer at all.
			if (timeout != TimeSpan.MaxValue)
			{
				this.timer.Interval = timeout;
				this.timer.Tick += this.WhenTimerTick;
				this.timer.Start();
			}
		}

		private void WhenTimerTick(object sender, EventArgs e)
		{
			// Stopping first makes the tick act only once.
			this.timer.Stop();
			var viewNavigator =
				NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
			// If no OrderViewState navigator is found, the timer just ends without moving on.
			if (viewNavigator != null)
			{
				if (this.nextViewTask != null)
				{
					viewNavigator.StartTask(this.nextViewTask, true);
				}
				else
				{
					viewNavigator.ActivateNextView();
				}
			}
		}

		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			// Stopping on unload keeps a pending tick from navigating after the view has gone.
			this.timer.Stop();
		}

		[SuppressMessage(
		"Microsoft.Usage",
		"CA1806:DoNotIgnoreMethodResults",
		MessageId = "System.Windows.Application.LoadComponent(System.Object,System.Uri)"),
		SuppressMessage(
		"Microsoft.Usage",
		"CA2209:AssembliesShouldDeclareMinimumSecurity")]
		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (_contentLoaded)
			{
				return;
			}
			_contentLoaded = true;
			System.Windows.Application.LoadComponent(this, new System.Uri("/ValnoRa.DiLand.SL.SilverlightApp;component/Navigation/Views/MessageView.xaml", System.UriKind.Relative));
			this.MessageTextBlock = (System.Windows.Controls.TextBlock)this.FindName("MessageTextBlock");
		}
	}
}
