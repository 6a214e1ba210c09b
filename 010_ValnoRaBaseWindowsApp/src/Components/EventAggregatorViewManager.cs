/*
 * Forwards each event raised on the shared EventAggregator instance to the given callback as a
 * name and a parameter. This happens only while the element is loaded: the subscription is added
 * on Loaded and removed on Unloaded, so an unloaded view receives no events.
 */
using System;
using System.Windows;
using ValnoRa.Base.Components;

namespace ValnoRa.Base.WindowsApp.Components
{
	/// <summary>
	/// Centralized management of EventAggregator subscription for a view
	/// </summary>
	public class EventAggregatorViewManager
	{
		private readonly Action<string, object> action;
		private readonly FrameworkElement element;
		public EventAggregatorViewManager(FrameworkElement element, Action<string, object> action)
		{
			this.element = element;
			this.action = action;
			this.element.Loaded += WhenLoaded;
			this.element.Unloaded += WhenUnloaded;
		}

		private void WhenEventRaised(object sender, EventAggregatorEventArgs e)
		{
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
	}
}
