/*
 * Hosts a view supplied at construction inside a templated WPF control, and overlays timed
 * messages that block mouse input while they are shown. A message goes through a show storyboard,
 * then a timer that holds it for the given duration, then a hide storyboard, and only after that
 * are clicks accepted again and the caller's callback run. The template parts looked up in
 * OnApplyTemplate must be in place before any message is displayed. An optional inactivity timer
 * is created only for a non-zero timeout, and any mouse press restarts it while it is running.
 * Three navigation commands are registered, and the hosted view can veto moving forward or back.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Logging;
    using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
    using RoutedEventArgs = System.Windows.RoutedEventArgs;

    public class OrderView2 : OrderViewBase {
        /// <summary>
        /// The two visibility properties default to Visible, and Title defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty NavigationButtonsVisibilityProperty = DependencyProperty.Register("NavigationButtonsVisibility", typeof(Visibility), typeof(OrderView2), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(OrderView2), new UIPropertyMetadata(String.Empty));
        public static readonly DependencyProperty TitleVisibilityProperty = DependencyProperty.Register("TitleVisibility", typeof(Visibility), typeof(OrderView2), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Stays null when the constructor receives TimeSpan.Zero, so every use must check for null
        /// first.
        /// </summary>
        private readonly DispatcherTimer timeoutTimer;
        private readonly UIElement viewContent;

        private FrameworkElement animatableContainer;
        private ContentControl messageContainer;
        private Action<object> onPopupClosedAction;
        private ContentControl popupContainer;
        private ContentControl viewContainer;

        static OrderView2() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OrderView2), new FrameworkPropertyMetadata(typeof(OrderView2)));
        }

        /// <summary>
        /// Set to false from the moment a message is displayed until its hide storyboard completes,
        /// and OnPreviewMouseDown consumes mouse presses in that window.
        /// </summary>
        private bool acceptClicks = true;
        private DispatcherTimer closeTimer;
        private TimeSpan messageDuration;
        private Action onMessageClose;
      
        /// <summary>
        /// The timer is only created and given its Tick handler and interval here; it is not
        /// started.
        /// </summary>
        public OrderView2(TimeSpan timeout, UIElement viewContent) : base(null) {
            if (timeout != TimeSpan.Zero) {
                this.timeoutTimer = new DispatcherTimer();
                this.timeoutTimer.Tick += this.WhenTimeoutTimerTick;
                this.timeoutTimer.Interval = timeout;
            }
            this.viewContent = viewContent;
        }

        private Storyboard UseStoryboard(string key) {
            // A copy per use, so the Completed handlers added to it do not pile up on the resource.
            return ((Storyboard)this.FindResource(key)).Clone();
        }

        public void DisplayWait() {
        }

        public void HideWait() {
        }

        public void UpdateStatus(BitmapSource image, string text) {
        }

        public void UpdatePrice() {
        }

        public Visibility NavigationButtonsVisibility {
            get { return (Visibility)GetValue(NavigationButtonsVisibilityProperty); }
            set { SetValue(NavigationButtonsVisibilityProperty, value); }
        }

        public object Title {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Visibility TitleVisibility {
            get { return (Visibility)GetValue(TitleVisibilityProperty); }
            set { SetValue(TitleVisibilityProperty, value); }
        }

        public void CloseDialog(object result = null) {
        }

        public void ClosePopup(object result = null) {
        }

        /// <summary>
        /// Needs OnApplyTemplate to have run first, otherwise messageContainer is still null when
        /// its content is set. Any callback already waiting in onMessageClose is replaced, unless a
        /// closeTimer tick has already captured it.
        /// </summary>
        public void DisplayMessage(object message, TimeSpan messageDuration, Action onClose) {
            this.acceptClicks = false;
            this.messageDuration = messageDuration;
            this.onMessageClose = onClose;
            this.messageContainer.Content = message;
            Storyboard storyboard = this.UseStoryboard("DisplayMessageStoryboard");
            storyboard.Completed += this.displayMessageStoryboard_Completed;
            storyboard.Begin(this.animatableContainer);
        }

        private void displayMessageStoryboard_Completed(object sender, EventArgs e) {
            // The message stays fully shown for the requested duration after the show animation ends.
            // A new timer is created on each completion and dropped once it fires.
            this.closeTimer = new DispatcherTimer() {Interval = this.messageDuration};
            this.closeTimer.Tick += this.closeTimer_Tick;
            this.closeTimer.Start();
        }

        /// <summary>
        /// The check runs on the tunnelling preview event, so it sees every press before child
        /// elements do. Marking the event handled while clicks are blocked stops ordinary handlers
        /// further along the route from receiving it.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseDown(e);
            if (this.timeoutTimer != null && this.timeoutTimer.IsEnabled) {
                this.StartTimeout();
            }
            e.Handled = !this.acceptClicks;
        }

        /// <summary>
        /// The callback is copied to a local and the field cleared before the hide animation runs.
        /// A message displayed during that animation therefore keeps its own callback, while this
        /// one still fires once the hide storyboard completes.
        /// </summary>
        private void closeTimer_Tick(object sender, EventArgs e) {
            this.closeTimer.Stop();
            this.closeTimer = null;
            Storyboard storyboard = this.UseStoryboard("HideMessageStoryboard");
            Action onClose = this.onMessageClose;
            this.onMessageClose = null;
            storyboard.Completed += (param0, param1) => {
                this.acceptClicks = true;
                if (onClose != null) {
                    onClose();
                }
            };
            storyboard.Begin(this.animatableContainer);
        }

        /// <summary>
        /// Each named part must exist with the cast type. A part of a different type throws
        /// InvalidCastException, and a missing PART_ViewContainer leads to a NullReferenceException
        /// on the next line. The view content passed to the constructor is placed into the template
        /// here.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            this.animatableContainer = (FrameworkElement)this.GetTemplateChild("PART_AnimatableContainer");
            this.viewContainer = (ContentControl)this.GetTemplateChild("PART_ViewContainer");
            this.messageContainer = (ContentControl)this.GetTemplateChild("PART_MessageContainer");
            this.popupContainer = (ContentControl)this.GetTemplateChild("PART_PopupContainer");
            this.viewContainer.Content = this.viewContent;
        }

        public void OpenPopup(FrameworkElement element, Action<object> onClosed = null, TimeSpan? timeout = null) {
        }

        public void OpenDialog(string title, FrameworkElement content, Action onConfirm = null, Action onCancel = null, TimeSpan? timeout = null) {
        }

        public void StartTimeout() {
        }

        public void StopTimeout() {
        }

        protected override void OnLoaded() {
            base.OnLoaded();
        }

        protected override void OnUnloaded() {
            base.OnUnloaded();
        }

        protected override void RegisterCommands(ValnoRa.Base.Commanding.CommandRegistry r) {
            base.RegisterCommands(r);
            r.Register("ActivatePreviousView", new Action(ActivatePreviousView));
            r.Register("CancelOrder", new Action(CancelOrder));
            // Only the forward command gets a key gesture, so pressing Return behaves like
            // activating the next view.
            r.Register("ActivateNextView", new Action(ActivateNextView), new KeyGesture(Key.Return));
        }

        void ActivateNextView()
        {
            // A view that does not implement IConfirmable always lets navigation advance.
            // Otherwise a false result from Confirm keeps the current view active.
            IConfirmable activeView = viewContent as IConfirmable;

            if(activeView == null || activeView.Confirm())
                this.ViewNavigator.ActivateNextView();
        }

        void ActivatePreviousView()
        {
            // The same veto rule applies going back: a view without ICancellable never blocks, and
            // a false result from Cancel does.
            ICancellable activeView = this.viewContent as ICancellable;

            if(activeView == null || activeView.Cancel())
                this.ViewNavigator.ActivatePreviousView();
        }

        void CancelOrder()
        {            
            // When confirmation is required, the order is not cancelled here; the decision passes
            // to OnCancelOrderMessageResponse through a Yes/No message. Otherwise the cancel task
            // starts at once with the reason Cancelled.
            if(ViewState.RequiresCancelConfirmation)
            {                
                this.ShowMessage("Annullare l'ordine?", MessageBoxButton.YesNo, OnCancelOrderMessageResponse);
            }
            else
            {
                this.ViewNavigator.StartTask(new CancelOrderViewTask(CancelOrderReason.Cancelled), false, true);
            }
        }

        void OnCancelOrderMessageResponse(object result)
        {             
        }

        void WhenTimeoutTimerTick(object sender, EventArgs e) {
        }
    }
}
