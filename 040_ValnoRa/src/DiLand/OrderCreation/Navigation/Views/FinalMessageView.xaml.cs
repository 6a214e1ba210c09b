/*
 * Shows a localized final message and, unless the timeout is TimeSpan.MaxValue, moves the order
 * navigation on once that timeout elapses. A timer tick stops the timer, looks up the enclosing
 * view navigator, then either starts the supplied next task or activates the next view. Unloading
 * stops the timer, so a removed view does not navigate.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using static ValnoRa.Base.Lang;
    using ValnoRa.Base.WindowsApp.Navigation;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    public partial class FinalMessageView : UserControl
    {
        private readonly OrderViewTask nextViewTask;
        private readonly DispatcherTimer timer = new DispatcherTimer();

        public FinalMessageView(string message, TimeSpan timeout, OrderViewTask nextViewTask)
            : this()
        {
            this.FinalMessageContainer.Text = LocManager.GetString(message);
            this.nextViewTask = nextViewTask;
            // MaxValue means no automatic advance, so the timer is never started.
            if (timeout != TimeSpan.MaxValue)
            {
                this.timer.Interval = timeout;
                this.timer.Tick += this.WhenTimerTick;
                this.timer.Start();
            }
        }

        public FinalMessageView()
        {
            this.InitializeComponent();
            this.Unloaded += this.WhenUnloaded;
        }

        private void WhenTimerTick(Object sender, EventArgs e)
        {
            // Stopping first makes the advance happen once per started timer.
            this.timer.Stop();
            ViewNavigator<OrderViewState> viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            // Without an enclosing navigator the tick does nothing.
            if (viewNavigator != null)
            {
                if (this.nextViewTask != null)
                {
                    viewNavigator.StartTask(this.nextViewTask, true, true);
                }
                else
                {
                    viewNavigator.ActivateNextView();
                }
            }
        }

        private void WhenUnloaded(Object sender, RoutedEventArgs e)
        {
            this.timer.Stop();
        }
    }
}
