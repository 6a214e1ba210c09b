/*
 * Shows an image, a localized message and one button per NextOperationItem after an order step. An
 * optional DispatcherTimer moves to the next view if the user does not choose. With AutoForward
 * set and exactly one operation, that operation runs as soon as the view loads and no buttons are
 * shown. Clicking a button stops the timer before its action runs, and unloading stops it as well,
 * so only one of these paths moves the flow forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp.Navigation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Pairs a localization key, shown as the button caption, with the action the button runs.
    /// </summary>
    public class NextOperationItem
    {
        public NextOperationItem(string name, Action action)
        {
            this.Name = name;
            this.Action = action;
        }

        public Action Action { get; private set; }

        public string Name { get; private set; }
    }

    public class NextOperationView : OrderViewBase
    {
        private readonly BitmapSource imageSource;
        private readonly string message;
        private readonly IEnumerable<NextOperationItem> operations;
        /// <summary>
        /// Acts as a one-shot timer: the tick handler stops it first. It is started only when a
        /// non-zero timeout was passed to the constructor.
        /// </summary>
        private readonly DispatcherTimer activateNextViewTimer = new DispatcherTimer();

        private Panel buttonsPanel;

        static NextOperationView()
        {            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NextOperationView), new FrameworkPropertyMetadata(typeof(NextOperationView)));            
        }

        public NextOperationView(BitmapSource imageSource, string message, IEnumerable<NextOperationItem> operations, TimeSpan? activateNextViewTimeout = null) : base(null)
        {
            this.imageSource = imageSource;
            this.message = message;
            this.operations = operations;
            // A null timeout becomes zero, which OnLoaded reads as "no automatic forwarding".
            this.activateNextViewTimer.Interval = activateNextViewTimeout ?? TimeSpan.Zero;
            this.activateNextViewTimer.Tick += WhenActivateNextViewTimerTick;
        }

        public bool AutoForward { get;set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.imageSource != null)
            {
                Image missingImageImage = (Image)this.GetTemplateChild("PART_Image");
                missingImageImage.Source = this.imageSource;
                // Caps the image at the bitmap's own width and height, so layout may shrink it but
                // never scale it up.
                missingImageImage.MaxWidth = this.imageSource.Width;
                missingImageImage.MaxHeight = this.imageSource.Height;
            }

            TextBlock messageTextBlock = (TextBlock)this.GetTemplateChild("PART_MessageTextBlock");
            // message is a localization key, not display text.
            messageTextBlock.Text = LocManager.GetString(this.message);

            this.buttonsPanel = (Panel)this.GetTemplateChild("PART_ButtonsPanel");
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Count() enumerates operations, and First() enumerates them again. Returning here
            // skips both the buttons and the timer.
            if (this.AutoForward && this.operations.Count() == 1)
            {
                var operation = this.operations.First();
                operation.Action();
                return;
            }
            else
            {
                if (this.buttonsPanel != null)
                {
                    this.buttonsPanel.Children.Clear();

                    foreach (var nextOperation in this.operations)
                    {
                        Button button = new Button
                        {
                            Content = LocManager.GetString(nextOperation.Name).ToLower(),
                            Height = 60,
                            MinWidth = 140
                        };

                        // Copied into a local so that each click handler keeps its own action.
                        var nextOperationAction = nextOperation.Action;

                        button.Click += (sender, e) =>
                        {
                            // Stopping first prevents the timer from also advancing the navigator
                            // after the chosen action.
                            this.activateNextViewTimer.Stop();
                            nextOperationAction();
                        };

                        this.buttonsPanel.Children.Add(button);
                    }
                }
            }

            // Runs even when PART_ButtonsPanel is absent, so a view without buttons can still
            // forward on its own.
            if (this.activateNextViewTimer.Interval != TimeSpan.Zero)
            {
                this.activateNextViewTimer.IsEnabled = true;
            }
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            // Keeps a pending tick from navigating after the view has left the visual tree.
            this.activateNextViewTimer.Stop();
        }

        private void WhenActivateNextViewTimerTick(object sender, EventArgs e)
        {
            this.activateNextViewTimer.Stop();

            // If no OrderViewState navigator is found among the view's ancestors, the tick has no
            // effect.
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (viewNavigator != null)
            {
                viewNavigator.ActivateNextView();
            }
        }
    }
}
