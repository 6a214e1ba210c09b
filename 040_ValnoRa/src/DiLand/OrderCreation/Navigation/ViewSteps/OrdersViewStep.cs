/*
 * Builds the orders screen from the current orders and system settings as tabs keyed by
 * localization strings. The all-orders tab is always present. A to-be-processed tab, and outside
 * print tool family products a recovered-orders tab, are added only when the data calls for them.
 * A single entry is returned as is, and several are wrapped in a tab control.
 */
using static ValnoRa.Base.Lang;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    public class OrdersViewStep : OrderViewStep
    {
        public OrdersViewStep()
        {
            Title = "S_Views_Orders_Title";
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            { Title = "S_Views_SelectOperation_HistoryIDorders"; }
        }

        protected override FrameworkElement GetOrderContent()
        {
            var dic = new Dictionary<string, FrameworkElement>();
            using (var session = new Session())
            {
                // The orders are loaded once and reused by every check below.
                ICollection<Order> orders = DomainHelper.GetOrders(session);

                if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
                {
                    var isPausedFound = false;
                    var isNotFoundDryLabFound = false;

                    // Iterates over a copy of the collection. Each order without a paused line has
                    // its dry lab status refreshed before being checked.
                    foreach (var order in orders.ToList())
                    {
                        if (order.Lines.Any(x => x.IsPaused))
                            isPausedFound = true;
                        else
                        {
                            order.RefreshDryLabStatus(false);
                            if (order.DryLabStatus == OrderDryLabStatus.NotFound)
                                isNotFoundDryLabFound = true;
                        }

                        // Stops at the first order that decides the question, so orders after it
                        // are not refreshed. Example: if the second of five orders has a paused
                        // line and the first is not NotFound, only the first is refreshed.
                        if (isPausedFound || isNotFoundDryLabFound)
                            break;
                    }

                    if (isPausedFound || isNotFoundDryLabFound)
                        dic.Add("S_Views_Orders_ToBeProcessed", new DryLabOrdersControl());

                    dic.Add("S_Views_Orders_AllOrders", new OrdersView());
                }
                else
                {
                    var show = false;
                    // The to-be-processed tab appears for lines with a product but no envelope,
                    // for paused lines, or whenever selvalor creation is on, even with no orders.
                    if (orders.Any(order => order.Lines.Any(line => (line.Product != null) && (line.OrderEnvelope == null))))
                    {
                        show = true;
                    }

                    if (orders.Any(order => order.Lines.Any(line => line.IsPaused)))
                    {
                        show = true;
                    }

                    // Studio installations never get selvalor creation, whatever DomainHelper
                    // reports.
                    var isSelvaLorCreation = !DiLandApp.Core.SystemSettings.IsStudio && DomainHelper.IsSelvaLorEnabled();

                    if (isSelvaLorCreation)
                    {
                        show = true;
                    }

                    if (show)
                    {
                        if (isSelvaLorCreation)
                        {
                            // With selvalor creation the tab content is a dock panel, with a
                            // centered toolbar docked on top holding a download button and the
                            // order control filling the rest.
                            var panel = new DockPanel();
                            var toolbarPanel = new WrapPanel() {HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0,0,0,10)};
                            DockPanel.SetDock(toolbarPanel, Dock.Top);
                            // The button sends ApplicationCommands.New with the parameter
                            // DownloadSelvaLorOrders, and handling is left to whatever command
                            // binding receives it.
                            toolbarPanel.Children.Add(new Button()
                            {
                                Content = LocManager.GetString("S_Texts_DownloadOrders"),
                                Command = ApplicationCommands.New,
                                CommandParameter = "DownloadSelvaLorOrders"
                            });
                            panel.Children.Add(toolbarPanel);
                            panel.Children.Add(new DryLabOrdersControl());
                            dic.Add("S_Views_Orders_ToBeProcessed", panel);
                        }
                        else
                        {
                            dic.Add("S_Views_Orders_ToBeProcessed", new DryLabOrdersControl());
                        }
                    }

                    dic.Add("S_Views_Orders_AllOrders", new OrdersView());
                    // Pending orders are queried through a fresh XPCollection on the same session
                    // instead of the orders list loaded above.
                    if (new XPCollection<Order>(session).Any(x => x.Status == OrderStatus.Pending))
                    {
                        dic.Add("S_Views_Orders_RecoveredOrders", new RecoveredOrdersView());
                    }
                }               
            }

            // A single entry, such as all orders alone when no other tab qualified, is returned
            // without tabs.
            if (dic.Count == 1)
            {
                return dic.Single().Value;
            }
            var tabControl = new TabControl();
            foreach (var pair in dic)
            {
                // Headers are resolved from the keys through the view state's localization
                // manager.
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
