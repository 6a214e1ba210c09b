/*
 * Lists orders that a remote service reports as still in progress, for the own account and for
 * each configured retailer, and lets the user mark them produced, shipped or ignored. The
 * constructor gathers the account credentials, gets the service proxies and registers four named
 * commands. WhenLoaded builds the grid columns and calls Reload. Reload asks the service for
 * working orders per account, fills in details from the matching local Order, and splits the
 * orders by shipping method into two grids. Each command goes through SetAs, which confirms with
 * the user, calls the service once per selected row and then reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.WebReferences.RemoteServiceProxy;
using System.Xml.Linq;
using ValnoRa.Base;


namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
	public partial class NotifySelvaLorOrderStatusProcessView : UserControl
	{


        #region constructor


        public NotifySelvaLorOrderStatusProcessView()
		{
			this.InitializeComponent();


            // The own account is queried first, and only when its code has content; retailer
            // accounts follow in collection order.
            var settings = Settings.GetSettings();


            credentialsList = new List<AccountCredentials>();


            if(settings.SelvaLorAccountCode.HasContent())
            {
                credentialsList.Add(
                    new AccountCredentials()
                    {
                        Code = settings.SelvaLorAccountCode, 
                        Password = settings.SelvaLorAccountPassword
                    }
                );
            }


            // Retailer configurations are read only here, so accounts added later appear only in a
            // newly created view.
            using (var session = new Session())
            {
                foreach(var retailerConfiguration in new XPCollection<RetailerConfiguration>(session))
                {
                    var credentials = new AccountCredentials()
                    {
                        Code = retailerConfiguration.AccountCode, 
                        RetailerCode = retailerConfiguration.RetailerCode,
                        Password = retailerConfiguration.Password,
                    };


                    credentialsList.Add(credentials);
                }
            }


            proxies = ProxyManager.GetProxies();


            commandRegistry = new CommandRegistry(this);


            commandRegistry.Register(
                "SetAsProduced",
                () =>
                {
                    // Only the two "SetAs" commands pass true, so only they can ask for a
                    // production note and forward it to the service.
                    SetAs(gridProduced, true,
                        (string id, string productionNote, AccountCredentials credentials) =>
                        {
                            proxies.RemoteService.SetOrderProduced(credentials, id, productionNote)
                            ;
                            return;
                        }
                    );
                }
            );


            commandRegistry.Register(
                "SetAsShipped",
                () =>
                {
                    SetAs(gridShipped, true,
                        (string id, string productionNote, AccountCredentials credentials) =>
                        {
                            proxies.RemoteService.SetOrderShipped(credentials, id, productionNote)
                            ;
                            return;
                        }
                    );
                }
            );


            commandRegistry.Register(
                "IgnoreProduced",
                () =>
                {
                    // Ignore commands pass false, so they always use a plain confirmation, and the
                    // note argument is dropped.
                    SetAs(gridProduced, false,
                        (string id, string productionNote, AccountCredentials credentials) =>
                        {
                            proxies.RemoteService.SetOrderIgnored(credentials, id)
                            ;
                            return;
                        }
                    );
                }
            );


            commandRegistry.Register(
                "IgnoreShipped",
                () =>
                {
                    SetAs(gridShipped, false,
                        (string id, string productionNote, AccountCredentials credentials) =>
                        {
                            proxies.RemoteService.SetOrderIgnored(credentials, id)
                            ;
                            return;
                        }
                    );
                }
            );


            Loaded += this.WhenLoaded;
        }


        #endregion


        #region private members


        /// <summary>
        /// Rebuilds both grids from the service on each call, replacing the previous item lists.
        /// </summary>
        private void Reload()
        {
            var remoteService = proxies.RemoteService;
            var orderInfos = new List<OrderInfo>();


            foreach (var credentials in credentialsList)
            {
                // Calls run one after another, one per account, and both grids are updated only
                // after all of them return.
                var workingOrdersXml = remoteService.GetWorkingOrders(credentials);


                // The reply is parsed as XML whose root holds Order elements. Malformed text makes
                // XElement.Parse throw. A missing ReplicationId or Number attribute makes the
                // Value access throw. Either one ends the reload.
                var workingOrdersElement = XElement.Parse(workingOrdersXml);


                var accountOrderInfos = workingOrdersElement.Elements("Order")
                    .Select(x => new OrderInfo()
                        {
                            ReplicationId = x.Attribute("ReplicationId").Value,
                            Number = x.Attribute("Number").Value
                        }
                    ).ToList();


                orderInfos.AddRange(accountOrderInfos);


                // Each account's orders are matched against the local database by Number, inside
                // their own unit of work.
                using (var unitOfWork = new UnitOfWork())
                {
                    foreach(var orderInfo in accountOrderInfos)
                    {
                        var order = unitOfWork.FindObject<Order>(new BinaryOperator("Number", orderInfo.Number));
                        // Orders with no local match keep default values, including null
                        // Credentials and the default ShippingMethodType.
                        if (order != null)
                        {
                            orderInfo.Price = order.Price;
                            orderInfo.Date = order.Date;
                            orderInfo.EndUserName = order.EndUserName;
                            orderInfo.Products = order.Products;


                            // A local order without a home shipping method counts as store pickup,
                            // so it lands in the produced grid.
                            if(order.HomeShippingMethod != null)
                            {
                                orderInfo.ShippingMethodType = order.HomeShippingMethod.ShippingMethodType;
                            }
                            else
                            {
                                orderInfo.ShippingMethodType = ShippingMethodType.StorePickup;
                            }


                            // Credentials are stored per order so that later status calls use the
                            // account that reported it.
                            orderInfo.Credentials = credentials;
                        }
                    }
                }
           }


            // Number is a string, so sorting is textual: "10" comes before "9".
            this.gridProduced.ItemsSource = orderInfos.Where(x => x.ShippingMethodType == ShippingMethodType.StorePickup).OrderBy(x => x.Number).ToList();
            this.gridShipped.ItemsSource = orderInfos.Where(x => x.ShippingMethodType == ShippingMethodType.ShipToCustomer).OrderBy(x => x.Number).ToList();
        }


        /// <summary>
        /// Runs the action for every selected row once the user agrees. A production note is asked
        /// for only when supportsProductionNote is set and exactly one row is selected; otherwise a
        /// plain confirmation passes an empty note. Example: two rows selected under SetAsProduced
        /// give a plain confirmation and two calls with an empty note.
        /// </summary>
        private void SetAs(DataGrid grid, bool supportsProductionNote, Action<string, string, AccountCredentials> action)
        {
            if (grid.SelectedItems.Count > 0)
            {
                if(supportsProductionNote && grid.SelectedItems.Count == 1)
                {
                    var inputControl = new InputControl();


                    this.OpenDialog("S_Texts_ConfirmOperationProductionNote", inputControl,
                        () =>
                        {
                            // The selection is read when the dialog callback runs, not when the
                            // dialog was opened.
                            foreach (OrderInfo orderOrderInfo in grid.SelectedItems)
                            {
                                action(orderOrderInfo.ReplicationId, inputControl.TypedText, orderOrderInfo.Credentials);
                            }


                            // Reloading after the loop refreshes both grids, so handled orders
                            // drop out once the service stops reporting them.
                            this.Reload();
                        }
                    );
                }
                else
                {
                    this.ShowConfirmation("S_Texts_ConfirmOperation",
                        () =>
                        {
                            foreach (OrderInfo orderOrderInfo in grid.SelectedItems)
                            {
                                action(orderOrderInfo.ReplicationId, String.Empty, orderOrderInfo.Credentials);
                            }


                            this.Reload();
                        }
                    );
                }
            }
            else
            {
                this.ShowMessage("S_Texts_NoItemsSelected");
            }
        }


		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
            // Columns are built in code so that their headers come from LocManager; both grids get
            // the same five columns.
            foreach (var grid in new[] { gridProduced, gridShipped })
            {
                grid.Columns.Add(
                    new DataGridTextColumn()
                    {
                        Header = LocManager.GetString("S_Columns_Orders_Number"),
                        Binding = new System.Windows.Data.Binding("Number"),
                    }
                );
                grid.Columns.Add(
                    new DataGridTextColumn()
                    {
                        Header = LocManager.GetString("S_Columns_Orders_Date"),
                        Binding = new System.Windows.Data.Binding("Date"),
                    }
                );
                grid.Columns.Add(
                    new DataGridTextColumn()
                    {
                        Header = LocManager.GetString("S_Columns_Orders_EndUserName"),
                        Binding = new System.Windows.Data.Binding("EndUserName"),
                    }
                );
                grid.Columns.Add(
                    new DataGridTextColumn()
                    {
                        Header = LocManager.GetString("S_prodotti"),
                        Binding = new System.Windows.Data.Binding("Products"),
                    }
                );
                // StringFormat "C" shows Price as a currency amount.
                grid.Columns.Add(
                    new DataGridTextColumn()
                    {
                        Header = LocManager.GetString("S_Views_OrderSummary_TotalPriceColumnHeader"),
                        Binding = new System.Windows.Data.Binding("Price")
                        {
                            StringFormat = "C"
                        }
                    }
                );
            }


            Reload();
        }


        #endregion


        #region private types


        /// <summary>
        /// Row model for both grids: it combines the service's ReplicationId and Number with the
        /// local order details and the reporting account.
        /// </summary>
        class OrderInfo
        {
            public AccountCredentials Credentials { get; set; }
            public DateTime Date { get; set; }
            public string EndUserName { get; set; }
            public string Number { get; set; }
            public decimal Price { get; set; }
            public string Products { get; set; }
            public string ReplicationId { get; set; }
            public ShippingMethodType ShippingMethodType { get; set; }
        }


        #endregion


        #region private data
        /// <summary>
        /// Holds the four commands registered in the constructor.
        /// </summary>
        private readonly CommandRegistry commandRegistry;
        /// <summary>
        /// Accounts to query, fixed at construction: the own account first when configured, then
        /// one per retailer configuration.
        /// </summary>
        private readonly List<AccountCredentials> credentialsList;
        /// <summary>
        /// Supplies the remote service used both for loading orders and for the status updates.
        /// </summary>
        private readonly Proxies proxies;
        #endregion


    }
}
