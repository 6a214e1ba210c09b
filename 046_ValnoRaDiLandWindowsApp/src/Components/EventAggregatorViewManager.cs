/*
 * Forwards every EventAggregator event to the supplied callback, passing its name and parameter,
 * but only while the element is loaded. It subscribes on Loaded and unsubscribes on Unloaded, so
 * the singleton neither calls into an unloaded view nor keeps a reference to it through the
 * handler.
 */
using System;
using System.Windows;
using ValnoRa.Base.Components;

namespace ValnoRa.DiLand.WindowsApp.Components
{
    public class EventAggregatorViewManager
    {
        #region Constructors

        public EventAggregatorViewManager(FrameworkElement element, Action<string, object> action)
        {
            this.element = element;
            this.action = action;

            this.element.Loaded += WhenLoaded;
            this.element.Unloaded += WhenUnloaded;
        }

        #endregion

        #region Private fields

        private readonly Action<string, object> action;
        private readonly FrameworkElement element;

        #endregion

        #region Private methods

        private void WhenEventRaised(object sender, EventAggregatorEventArgs e)
        {
            // No filtering happens here: every event name reaches the callback, which must ignore
            // the names it does not handle.
            action(e.Name, e.Parameter);
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            EventAggregator.Instance.EventRaised += WhenEventRaised;
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            EventAggregator.Instance.EventRaised -= WhenEventRaised;
        }

        #endregion
    }
}
