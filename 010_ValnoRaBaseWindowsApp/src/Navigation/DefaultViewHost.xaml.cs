/*
 * Hosts views by stacking them in the G panel and showing only the latest one. DisplayView hides
 * the other children at once and raises the new view's z-index. It then removes the old children
 * later, at Loaded priority on the dispatcher. The view navigator is built once, when the control
 * first loads, by the factory given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ValnoRa.Base.WindowsApp.Navigation
{
	public partial class DefaultViewHost : UserControl, IViewHost
	{
		private readonly Func<IViewHost, object> createViewNavigator;
		private int zIndex = 0;
		private object viewNavigator;

		/// <summary>
		/// This constructor does not subscribe to Loaded, so ViewNavigator stays null.
		/// </summary>
		public DefaultViewHost()
		{
			InitializeComponent();
		}

		public DefaultViewHost(Func<IViewHost, object> createViewNavigator)
			: this()
		{
			this.createViewNavigator = createViewNavigator;
			Loaded += WhenLoaded;
		}

		#region IViewHost Members

		public object ViewNavigator
		{
			get { return viewNavigator; }
		}

		public void DisplayView(FrameworkElement view)
		{
			List<FrameworkElement> prevChildren = new List<FrameworkElement>();
			foreach (FrameworkElement child in G.Children)
			{
				if (child != view)
				{
					prevChildren.Add(child);
					child.Visibility = System.Windows.Visibility.Hidden;
				}
			}

			if (!G.Children.Contains(view))
			{
				G.Children.Add(view);
			}
			// zIndex grows with each call, so the latest view is on top: the first call gives 1
			// and the second gives 2.
			Panel.SetZIndex(view, ++zIndex);
			// The Contains check skips children that are already gone, for example ones removed by
			// an earlier deferred pass.
			this.Dispatcher.BeginInvoke(new Action(() =>
				{
					foreach (FrameworkElement childElement in prevChildren)
					{
						if (G.Children.Contains(childElement))
						{
							G.Children.Remove(childElement);
						}
					}
				}), DispatcherPriority.Loaded);
		}

		#endregion

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			if (viewNavigator == null)
			{
				viewNavigator = createViewNavigator(this);
			}
		}
	}
}
