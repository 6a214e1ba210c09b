using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Closes the tab that shows the order once this step is on screen, so the order ends with
    /// its tab. The tab control is the given one, else the one holding the order's screen.
    /// </summary>
    internal class ClosingTabViewStep : OrderViewStep
    {
        private readonly TabControl tabControl;

        public ClosingTabViewStep(TabControl tabControl = null)
        {
            this.tabControl = tabControl;
            DisplayButtonBar = false;
            DisplayHeaderBar = false;
        }

        protected override FrameworkElement GetOrderContent()
        {
            var view = new Grid();
            view.Loaded += (sender, e) =>
            {
                var host = view.FindAncestor<OrderCreationView>();
                var tabs = tabControl ?? (host == null ? null : host.FindAncestor<TabControl>());
                if (tabs == null)
                {
                    return;
                }
                var tab = tabs.Items.OfType<TabItem>().FirstOrDefault(x => x.Content == host);
                tabs.Items.Remove(tab ?? tabs.SelectedItem);
            };
            return view;
        }
    }
}
