namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.Helpers;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
    using ValnoRa.DiLand.OrderCreation.ProcessView;
    using ValnoRa.DiLand.WindowsApp;

    /// <summary>
    /// The shell of one order step: a header with the step's title and status, the step's content,
    /// and a button bar going back, forward or cancelling the order. Going forward asks an
    /// IConfirmable content first, going back asks an ICancellable one. While the step supports
    /// it, the order is cancelled after the configured seconds without input.
    /// </summary>
    public class OrderView : OrderViewBase, IOrderView
    {
        private readonly FrameworkElement content;
        private readonly OrderViewStep viewStep;

        private readonly TextBlock statusTextBlock = new TextBlock { Margin = new Thickness(10, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly Image statusImage = new Image { Height = 32 };
        private readonly TextBlock priceTextBlock = new TextBlock { FontSize = 24, Margin = new Thickness(10, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Collapsed };
        private readonly Border waitLayer = new Border { Visibility = Visibility.Collapsed, Background = System.Windows.Media.Brushes.Transparent, Cursor = Cursors.Wait };
        private readonly StackPanel headerBar = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly StackPanel buttonBar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        private readonly ContentControl container = new ContentControl();

        private DispatcherTimer timeoutTimer;

        public OrderView(OrderViewStep viewStep, FrameworkElement content)
            : base(viewStep.ViewNavigator)
        {
            this.viewStep = viewStep;
            this.content = content;

            this.TitleTextBlock = new TextBlock { FontSize = 24, VerticalAlignment = VerticalAlignment.Center };
            this.ActivatePreviousViewButton = new Button { Command = ApplicationCommands.New, CommandParameter = "ActivatePreviousView", MinWidth = 140, Height = 60 };
            this.ActivateNextViewButton = new Button { Command = ApplicationCommands.New, CommandParameter = "ActivateNextView", MinWidth = 140, Height = 60 };
            this.CancelOrderButton = new Button { Command = ApplicationCommands.New, CommandParameter = "CancelOrder", MinWidth = 140, Height = 60 };

            this.headerBar.Children.Add(this.TitleTextBlock);
            this.headerBar.Children.Add(this.statusImage);
            this.headerBar.Children.Add(this.statusTextBlock);
            this.headerBar.Children.Add(this.priceTextBlock);
            this.buttonBar.Children.Add(this.CancelOrderButton);
            this.buttonBar.Children.Add(this.ActivatePreviousViewButton);
            this.buttonBar.Children.Add(this.ActivateNextViewButton);
            this.container.Content = content;

            var layout = new DockPanel();
            DockPanel.SetDock(this.headerBar, Dock.Top);
            DockPanel.SetDock(this.buttonBar, Dock.Bottom);
            layout.Children.Add(this.headerBar);
            layout.Children.Add(this.buttonBar);
            layout.Children.Add(this.container);

            var root = new Grid();
            root.Children.Add(layout);
            root.Children.Add(this.waitLayer);
            this.Content = root;

            this.PreviewMouseDown += (sender, e) => this.RestartTimeout();
            this.PreviewKeyDown += (sender, e) => this.RestartTimeout();
            this.PreviewTouchDown += (sender, e) => this.RestartTimeout();

            this.UpdateFromStep();
        }

        /// <summary>
        /// Raised by the window when a removable device is connected while this step is shown.
        /// </summary>
        public event EventHandler DeviceArrival;

        public Button ActivateNextViewButton { get; private set; }

        public Button ActivatePreviousViewButton { get; private set; }

        public Button CancelOrderButton { get; private set; }

        public TextBlock TitleTextBlock { get; private set; }

        public OrderViewStep ViewStep
        {
            get { return this.viewStep; }
        }

        public void DisplayWait()
        {
            this.waitLayer.Visibility = Visibility.Visible;
        }

        public void HideWait()
        {
            this.waitLayer.Visibility = Visibility.Collapsed;
        }

        public void OnDeviceArrival()
        {
            var handler = this.DeviceArrival;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Opens the setup of the menu entry in a dialog, with the entry's extra actions. The values
        /// kept in the database Settings are edited in a unit of work, committed on confirm.
        /// </summary>
        public void SetUpParameters(string title, string setUpParameters, ICollection<EditObjectPropertiesAction> actions, string helpMessage)
        {
            var settings = DiLandApp.Core.Settings;
            var unitOfWork = new UnitOfWork();
            settings.Session = unitOfWork;
            settings.LoadDatabaseSettings();
            var control = new EditObjectPropertiesProcessView(this, settings, setUpParameters, actions);
            ViewUtils.OpenDialog(this, title, helpMessage, control, () =>
            {
                settings.SaveDatabaseSettings();
                unitOfWork.CommitChanges();
                settings.Save();
            });
        }

        public void StartTimeout()
        {
            TimeSpan dueTime = this.viewStep.TimeoutDueTime;
            if (dueTime <= TimeSpan.Zero || this.ViewState == null || !this.ViewState.SupportsTimeout)
            {
                return;
            }

            if (this.timeoutTimer == null)
            {
                this.timeoutTimer = new DispatcherTimer { Interval = dueTime };
                this.timeoutTimer.Tick += this.WhenTimeoutTimerTick;
            }

            this.timeoutTimer.Start();
        }

        public void StopTimeout()
        {
            if (this.timeoutTimer != null)
            {
                this.timeoutTimer.Stop();
            }
        }

        /// <summary>
        /// Shows the step's title and the buttons the step and the navigator allow now.
        /// </summary>
        public void UpdateFromStep()
        {
            this.TitleTextBlock.Text = this.viewStep.GetTitle();
            this.headerBar.Visibility = this.viewStep.DisplayHeaderBar ? Visibility.Visible : Visibility.Collapsed;
            this.buttonBar.Visibility = this.viewStep.DisplayButtonBar ? Visibility.Visible : Visibility.Collapsed;
            this.ActivatePreviousViewButton.Visibility = this.viewStep.DisplayActivatePreviousViewButton ? Visibility.Visible : Visibility.Hidden;
            this.ActivateNextViewButton.Visibility = this.viewStep.DisplayActivateNextViewButton ? Visibility.Visible : Visibility.Hidden;
            this.CancelOrderButton.Visibility = this.viewStep.DisplayCancelOrderButton ? Visibility.Visible : Visibility.Hidden;
            var lm = this.viewStep.ViewNavigator.ViewState.LocManager;
            this.ActivatePreviousViewButton.Content = lm.GetString("S_Buttons_Back");
            this.ActivateNextViewButton.Content = lm.GetString("S_Buttons_Next");
            this.CancelOrderButton.Content = lm.GetString("S_Buttons_CancelOrder");
        }

        /// <summary>
        /// Shows the order's total as the order summary computes it (also for photos not yet in
        /// order lines), in the kiosk's currency; nothing while there is no order.
        /// </summary>
        public void UpdatePrice()
        {
            var order = this.ViewState == null ? null : this.ViewState.Order;
            if (order == null)
            {
                this.priceTextBlock.Visibility = Visibility.Collapsed;
                return;
            }

            this.priceTextBlock.Text = OrderSummaryHelper.GetOrderSummary(this.ViewState).Price.ToString("C");
            this.priceTextBlock.Visibility = Visibility.Visible;
        }

        public void UpdateStatus(BitmapSource image, string text)
        {
            this.statusImage.Source = image;
            this.statusTextBlock.Text = text;
        }

        /// <summary>
        /// Processes an order found by its unlock barcode (paid at the counter) or by its search
        /// barcode; an order already processed is only reported.
        /// </summary>
        public void VerifyAndProcessOrder(Order order, bool isUnlocked)
        {
            if (order.IsProcessed)
            {
                ViewUtils.ShowMessage(this, "S_Texts_OrderAlreadyProcessed", MessageBoxButton.OK);
                return;
            }

            if (isUnlocked)
            {
                order.PaymentStatus = OrderPaymentStatus.TotallyPaid;
            }

            this.ProcessOrder(order);
        }

        public void VerifyAndProcessDiLandWebOrder(Order order)
        {
            this.VerifyAndProcessOnlineOrder(order, order.PaymentStatus == OrderPaymentStatus.TotallyPaid
                || DiLandApp.Core.Settings.DiLandWebOrderReleaseMode == DiLandWebOrderReleaseMode.OrderRelease);
        }

        public void VerifyAndProcessSolnovexOrder(Order order)
        {
            this.VerifyAndProcessOnlineOrder(order, order.SolnovexPaid
                || DiLandApp.Core.Settings.SolnovexOrderReleaseMode == SolnovexOrderReleaseMode.OrderRelease);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            this.StartTimeout();
            this.UpdatePrice();
            this.viewStep.OnFocused();
            string message = this.viewStep.GetInitialDisplayMessage();
            if (!string.IsNullOrEmpty(message))
            {
                if (this.viewStep.HasToManuallyCloseInitialDisplayMessage())
                {
                    ViewUtils.ShowMessage(this, message, MessageBoxButton.OK);
                }
                else
                {
                    ViewUtils.DisplayLongMessage(this, message);
                }
            }
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();
            this.StopTimeout();
        }

        protected override void RegisterCommands(CommandRegistry registry)
        {
            base.RegisterCommands(registry);
            registry.Register("ActivateNextView", this.ActivateNextView);
            registry.Register("ActivatePreviousView", this.ActivatePreviousView);
            registry.Register("CancelOrder", () => CancelOrder(this));
        }

        private void ActivateNextView()
        {
            var confirmable = this.content as IConfirmable;
            if (confirmable != null && !confirmable.Confirm())
            {
                return;
            }

            this.ViewNavigator.ActivateNextView();
        }

        private void ActivatePreviousView()
        {
            var cancellable = this.content as ICancellable;
            if (cancellable != null && !cancellable.Cancel())
            {
                return;
            }

            this.ViewNavigator.ActivatePreviousView();
        }

        /// <summary>
        /// Follows the view state's cancel strategy (LanrenexOrderView's too).
        /// </summary>
        internal static void CancelOrder(OrderViewBase view)
        {
            switch (view.ViewState.CancelStrategy)
            {
                case CancelStrategy.CancelOrder:
                    view.ViewNavigator.StartTask(new CancelOrderViewTask(CancelOrderReason.Cancelled));
                    break;
                case CancelStrategy.RestartViewTask:
                    view.ViewNavigator.RestartTask();
                    break;
                case CancelStrategy.QuitApplication:
                    DiLandApp.Core.QuitApplication();
                    break;
            }
        }

        private void ProcessOrder(Order order)
        {
            order.Process();
            order.Save();
            var unitOfWork = order.Session as UnitOfWork;
            if (unitOfWork != null)
            {
                unitOfWork.CommitChanges();
            }

            ViewUtils.ShowMessage(this, "S_Messages_OperationCompleted", MessageBoxButton.OK, result => this.ViewNavigator.ActivateNextView());
        }

        /// <summary>
        /// An order paid online, or released without verifying its payment (release mode
        /// OrderRelease), is processed (or reported) as any other; one still to pay goes by its key
        /// to the payment choice, whose card payment on an SL server loads, pays and only then
        /// processes it.
        /// </summary>
        private void VerifyAndProcessOnlineOrder(Order order, bool isReleased)
        {
            if (isReleased || order.IsProcessed)
            {
                this.VerifyAndProcessOrder(order, false);
                return;
            }

            this.ViewState.OrderKey = order.Oid;
            this.ViewNavigator.StartTask(new SimpleViewTask(new SelectProcessConfirmationModeViewStep()), false, true);
        }

        private void RestartTimeout()
        {
            if (this.timeoutTimer != null && this.timeoutTimer.IsEnabled)
            {
                this.timeoutTimer.Stop();
                this.timeoutTimer.Start();
            }
        }

        private void WhenTimeoutTimerTick(object sender, EventArgs e)
        {
            this.timeoutTimer.Stop();
            this.ViewNavigator.StartTask(new CancelOrderViewTask(CancelOrderReason.Timeout));
        }
    }
}
