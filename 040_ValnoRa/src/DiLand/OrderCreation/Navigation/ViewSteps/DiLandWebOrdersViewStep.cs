/*
 * Builds the order screen content for selvalor web orders: two order lists, one filtered to
 * unprocessed and one to processed selvalor orders, each keyed by a localization key and placed in
 * tabs whose headers come from the view state's localization manager.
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
    internal class DiLandWebOrdersViewStep : OrderViewStep
    {
        public DiLandWebOrdersViewStep()
        {
            Title = "S_Views_Orders_Title";
        }

        /// <summary>
        /// Both tabs hold only selvalor orders, split by processed state, so two tabs are always
        /// shown.
        /// </summary>
        protected override FrameworkElement GetOrderContent()
        {
            var dic = new Dictionary<string, FrameworkElement>();
            // A session is opened and disposed around building the views without being passed to
            // them.
            using (new Session())
            {
                // Each key is resolved through the localization manager when the tabs are built,
                // so it must be a string key, not display text.
                dic.Add("S_Views_Orders_ToBeProcessed", new OrdersToBeProcessedView()
                {
                    Filter = x => !x.IsProcessed && x.IsFromSelvaLor,
                    StyleName = "DiLandWebOrdersView"
                });
                dic.Add("S_Views_Orders_AllOrders", new OrdersToBeProcessedView
                {
                    Filter = x => x.IsProcessed && x.IsFromSelvaLor,
                    StyleName = "DiLandWebOrdersView"
                });
            }
            if (dic.Count == 1)
            {
                return dic.Single().Value;
            }
            var tabControl = new TabControl();
            foreach (var pair in dic)
            {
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
