/*
 * Shows a product's 3D views one at a time, each in its own SingleViewGadget3DPreviewControl. With
 * several views, a DispatcherTimer advances to the next view every three seconds and wraps back to
 * the start. Each new view fades in over half a second on top of the previous one, and the
 * previous view is removed once the fade finishes. Unloading the control pauses the cycle, and
 * loading it again resumes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Controls
{
    public partial class Gadget3DPreviewControl : UserControl
    {
        public Gadget3DPreviewControl()
        {
            InitializeComponent();
        }

        public Gadget3DPreviewControl(FrameworkElement pageElement, IList<Product3DView> views) : this()
        {
            this.pageElement = pageElement;
            this.views = views;
            // The views list must be non-empty. With zero views, the else branch reads views[1]
            // and throws.
            if (views.Count == 1)
            {
                Display3DView(views.Single<Product3DView>());
            }
            else
            {
                // The handler stops the timer before advancing. Display3DView then restarts it, so
                // each view gets a full interval.
                timer.Tick += delegate
                {
                    timer.Stop();
                    DisplayNext3DView();
                };
                Unloaded += delegate { timer.Stop(); };
                Loaded += delegate { if (!timer.IsEnabled) timer.Start(); };
                // The index is incremented before use, so with three views the order shown is 1,
                // 2, 0, 1, and views[0] is not shown first.
                DisplayNext3DView();
            }
        }

        private void Display3DView(Product3DView view)
        {
            SingleViewGadget3DPreviewControl elementToDisplay = new SingleViewGadget3DPreviewControl(pageElement, view);
            DisplayThroughOpacity(ResourcesContainer, elementToDisplay, false);
            timer.Interval = defaultDuration;
            timer.Start();
        }

        private void DisplayNext3DView()
        {
            currentViewIndex++;
            if (currentViewIndex == views.Count)
            {
                currentViewIndex = 0;
            }
            Display3DView(views[currentViewIndex]);
        }

        /// <summary>
        /// The new element starts transparent and is stacked one z-index above the current top
        /// child. For example, if the previous child's z-index is 5, the new one gets 6, and the
        /// value wraps to 0 at int.MaxValue.
        /// </summary>
        private void DisplayThroughOpacity(Grid grid, FrameworkElement elementToDisplay, bool hideUsingOpacity)
        {
            elementToDisplay.Opacity = 0.0;
            UIElement elementToHide = null;
            if (grid.Children.Count == 0)
            {
                grid.Children.Add(elementToDisplay);
            }
            else
            {
                elementToHide = grid.Children[grid.Children.Count - 1];
                grid.Children.Add(elementToDisplay);
                int zIndex = Panel.GetZIndex(elementToHide) + 1;
                if (zIndex == int.MaxValue)
                {
                    zIndex = 0;
                }
                Panel.SetZIndex(elementToDisplay, zIndex);
                // Only two children are kept. Adding C to [A, B] removes A, leaving B (the element
                // being hidden) and C.
                while (grid.Children.Count > 2)
                {
                    grid.Children.RemoveAt(0);
                }
            }
            if (elementToHide != null && hideUsingOpacity)
            {
                elementToHide.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0.0, displayThroughOpacityDuration));
            }
            DoubleAnimation doubleAnimation = new DoubleAnimation(1.0, displayThroughOpacityDuration);
            // When hideUsingOpacity is false, the old element stays fully visible underneath until
            // the new one is opaque, and only then is it removed.
            doubleAnimation.Completed += delegate
            {
                if (elementToHide != null && !hideUsingOpacity)
                {
                    grid.Children.Remove(elementToHide);
                }
                elementToHide = null;
            };
            elementToDisplay.BeginAnimation(UIElement.OpacityProperty, doubleAnimation);
        }

        private readonly FrameworkElement pageElement;

        private readonly IList<Product3DView> views;

        private int currentViewIndex;

        /// <summary>
        /// This is how long each view stays on screen before the timer moves on to the next.
        /// </summary>
        private readonly TimeSpan defaultDuration = TimeSpan.FromSeconds(3.0);

        private readonly TimeSpan displayThroughOpacityDuration = TimeSpan.FromMilliseconds(500.0);

        private readonly DispatcherTimer timer = new DispatcherTimer();
    }
}
