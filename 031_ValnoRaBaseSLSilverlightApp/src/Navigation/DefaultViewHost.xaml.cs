/*
 * Shows one view at a time in the child panel G, and creates a navigator object from a factory
 * once the control is loaded. DisplayView collapses the other children, adds the view if it is
 * absent, raises its z-index and then removes the others.
 */
namespace ValnoRa.Base.SL.SilverlightApp.Navigation
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    public partial class DefaultViewHost : UserControl, IViewHost
    {
        private readonly Func<IViewHost, Object> createViewNavigator;
        private Object viewNavigator;
        private int zIndex;

        public DefaultViewHost()
        {
            this.InitializeComponent();
        }

        public DefaultViewHost(Func<IViewHost, Object> createViewNavigator)
            : this()
        {
            this.createViewNavigator = createViewNavigator;
            // Only this constructor subscribes to Loaded, so with the parameterless one
            // ViewNavigator stays null.
            this.Loaded += this.WhenLoaded;
        }

        public Object ViewNavigator
        {
            get { return this.viewNavigator; }
        }

        public void DisplayView(FrameworkElement view)
        {
            var existingViews = new List<FrameworkElement>();

            foreach (FrameworkElement e in this.G.Children)
            {
                if (e != view)
                {
                    existingViews.Add(e);
                    e.Visibility = Visibility.Collapsed;
                }
            }

            if (!this.G.Children.Contains(view))
            {
                this.G.Children.Add(view);
            }
            // The counter rises on each call, so the newest view stacks highest.
            Canvas.SetZIndex(view, ++this.zIndex);
            
            // Removal runs in a second pass because changing G.Children while enumerating it would
            // break the first loop.
            foreach (var e in existingViews)
            {
                if (this.G.Children.Contains(e))
                {
                    this.G.Children.Remove(e);
                }
            }
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // Runs the factory once, even if Loaded fires again.
            if (this.viewNavigator == null)
            {
                this.viewNavigator = createViewNavigator(this);
            }
        }
    }
}
