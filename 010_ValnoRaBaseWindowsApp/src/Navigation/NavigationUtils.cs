/*
 * Extension method that walks up the visual tree from an element. It returns the nearest host
 * whose navigator is a ViewNavigator for the requested state type and whose state passes the
 * optional filter. Hosts that fail either test are skipped, and null is returned after the root.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace ValnoRa.Base.WindowsApp.Navigation
{
	public static class NavigationUtils
	{
		public static ViewNavigator<TViewState> GetViewNavigator<TViewState>(this DependencyObject dependencyObject, Func<TViewState, bool> func = null)
		{
			DependencyObject currentDependencyObject = dependencyObject;
			while (currentDependencyObject != null)
			{
				// The parent is taken before testing, so the starting element itself is never
				// checked.
				currentDependencyObject = VisualTreeHelper.GetParent(currentDependencyObject);
				if (currentDependencyObject is IViewHost)
				{
					ViewNavigator<TViewState> viewNavigator = ((IViewHost)currentDependencyObject).ViewNavigator as ViewNavigator<TViewState>;
					if (viewNavigator != null)
					{
						if (func != null)
						{
							if (func(viewNavigator.ViewState))
							{
								return viewNavigator;
							}
						}
						else
						{
							return viewNavigator;
						}
					}
				}
			}
			return null;
		}
	}
}
