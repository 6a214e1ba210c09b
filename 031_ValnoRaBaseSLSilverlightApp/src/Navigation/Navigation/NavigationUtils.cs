/*
 * Walks up the visual tree from an element to the nearest ancestor IViewHost whose navigator has
 * the requested state type and, when a filter is given, whose state passes it; if none is found it
 * returns null.
 */
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValnoRa.Base.SL.SilverlightApp.Navigation.Navigation {
    public static class NavigationUtils {

        public static ViewNavigator<TViewState> GetViewNavigator<TViewState>(DependencyObject dependencyObject, Func<TViewState, bool> func = null) {

            DependencyObject childObject = dependencyObject;

            while (childObject != null) {

                // The parent is taken before the check, so the starting element itself is never
                // tested; GetParent returning null at the root ends the loop.
                childObject = VisualTreeHelper.GetParent(childObject);

                IViewHost viewHost = childObject as IViewHost;

                if (viewHost != null) {

                    ViewNavigator<TViewState> viewNavigator = viewHost.ViewNavigator as ViewNavigator<TViewState>;

                    if (viewNavigator != null) {

                        if (func == null || func(viewNavigator.ViewState)) {

                            return viewNavigator;

                        }
                    }

                }
            }

            return null;
        }

    }

}
