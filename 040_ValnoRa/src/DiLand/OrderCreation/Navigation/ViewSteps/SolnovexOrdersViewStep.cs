/*
 * Builds the order screen for Solnovex orders as two lists of the same view type, filtered to
 * unprocessed and to processed Solnovex orders and styled alike. They are placed in tabs whose
 * headers are localized from their keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SolnovexOrdersViewStep : OrderViewStep
    {
        public SolnovexOrdersViewStep()
        {
            Title = "S_Views_Orders_Title";
        }

        /// <summary>
        /// Both tabs hold only Solnovex orders, split by processed state; with two fixed entries
        /// the tab control is always built.
        /// </summary>
        protected override FrameworkElement GetOrderContent()
        {
            var dic = new Dictionary<string, FrameworkElement>();
            // A session is opened and disposed around building the views without being handed to
            // them.
            using (new Session())
            {
                // The first tab uses the same view type as the second, and only the filter tells
                // them apart.
                dic.Add("S_Views_Orders_ToBeProcessed", new OrdersToBeProcessedView
                {
                    Filter = x => !x.IsProcessed && x.FromSolnovex,
                    StyleName = "SolnovexOrdersView"
                });
                dic.Add("S_Views_Orders_AllOrders", new OrdersToBeProcessedView
                {
                    Filter = x => x.IsProcessed && x.FromSolnovex,
                    StyleName = "SolnovexOrdersView"
                });
            }
            if (dic.Count == 1)
            {
                return dic.Single().Value;
            }
            var tabControl = new TabControl();
            foreach (var pair in dic)
            {
                // Tabs follow the dictionary's enumeration order, and each header is looked up
                // through the view state's localization manager.
                tabControl.Items.Add(new TabItem
                {
                    Header = ViewNavigator.ViewState.LocManager.GetString(pair.Key),
                    Content = pair.Value
                });
            }
            return tabControl;
        }
    }
}
