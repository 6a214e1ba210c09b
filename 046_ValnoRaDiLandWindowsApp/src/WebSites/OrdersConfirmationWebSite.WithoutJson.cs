/*
 * Serves an HTML page listing what still needs confirmation and handles the confirm and delete
 * links on that page. OnDefault fills OrderLineTemplate.htm once per pending row and splices the
 * joined rows into OrdersConfirmationTemplate.htm at its ORDERS marker. Rows come first from open
 * order lines, then from reserved transfer orders of each output profile. Each row carries two
 * links whose query string names a command and an object key; the relay pages registered in
 * GetPages read them, change a status or delete, and redirect back to /index.htm. Templates are
 * read as UTF-8 text from WPF resources addressed by pack URIs.
 */
namespace ValnoRa.DiLand.WindowsApp.WebSites
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.Base.Components;
    using DevExpress.Xpo;

    class OrdersConfirmationWebSite: WebSite
    {
        /// <summary>
        /// Each path maps to a handler that receives the raw HttpListenerRequest and returns a
        /// producer for the response.
        /// </summary>
        protected override IEnumerable<WebSitePage> GetPages()
        {            
            yield return new RelayWebSitePage("/execute_command.htm", OnExecuteCommand);
            yield return new RelayWebSitePage("/execute_order_command.htm", OnExecuteOrderCommand);
        }

        protected override WebSitePageProducer OnDefault(HttpListenerRequest request)
        {
            // One XPO session serves both the order query and the transfer-order queries of this
            // request.
            Session session = new Session();

            ICollection<Order> orders = DomainHelper.GetOrders(session);

            string html = GetContent("OrdersConfirmationTemplate.htm");

            string ordersHtml = string.Empty;

            foreach (var order in orders)
            {       
                // A line is shown only if it is not yet in an envelope and not cancelled. For an
                // order with three lines, one cancelled and one in an envelope, one row is
                // produced; if no line passes, the order adds nothing.
                var lines = order.Lines.Where(x => x.OrderEnvelope == null && x.Status != OrderLineStatus.Cancelled).ToList();
                if (lines.Count > 0)
                {
                    foreach (var line in lines)
                    {
                        // Each row starts from a fresh read of the line template. Placeholders are
                        // HTML comments, so any one the template lacks is simply skipped by
                        // Replace.
                        string orderHtml = GetContent("OrderLineTemplate.htm");
                        // Links carry the line's Oid and target the order-line endpoint, so
                        // confirming or deleting acts on this single line, not on the whole order.
                        string processUrl = "execute_order_command.htm?command=process_order_line&order_line=" + line.Oid;
                        string deleteUrl = "execute_order_command.htm?command=delete_order_line&order_line=" + line.Oid;
                        
                        orderHtml = orderHtml.Replace("<!-- NUMBER -->", order.Number.ToString());
                        orderHtml = orderHtml.Replace("<!-- DATE -->", order.Date.ToString());
                        // Only free-text fields are HTML-encoded. Number, date, price and URLs go
                        // in as is; the date and the "C" currency format follow the current
                        // culture.
                        orderHtml = orderHtml.Replace("<!-- ENDUSERNAME -->", WebUtility.HtmlEncode(order.EndUserName));
                        orderHtml = orderHtml.Replace("<!-- PRICE -->", line.Price.ToString("C"));
                        orderHtml = orderHtml.Replace("<!-- PRODUCT -->", WebUtility.HtmlEncode(line.Product.FullName));
                        // The quantity shown is the line's image count.
                        orderHtml = orderHtml.Replace("<!-- QUANTITY -->", line.CountTotalImages().ToString());
                        orderHtml = orderHtml.Replace("<!-- CONFIRM_URL -->", processUrl);
                        orderHtml = orderHtml.Replace("<!-- DELETE_URL -->", deleteUrl);
                        ordersHtml += orderHtml;
                    }
                }
            }

            // 1. Visualizza anche gli ordini esterni in stato da confermare.
            var profiles = DomainHelper.GetOutputProfiles(session);
            // Profiles with no reserved transfer orders add no rows.
            foreach (var profile in profiles)
            {
                var externalOrders = DomainHelper.GetTransferOrdersByStatus(session, profile.Oid, TransferOrderStatus.Reserved);
                foreach (var order in externalOrders)
                {
                    string orderHtml = GetContent("OrderLineTemplate.htm");
                    // These links go to execute_command.htm with the transfer order's Oid, so
                    // OnExecuteCommand handles them rather than OnExecuteOrderCommand.
                    string processUrl = "execute_command.htm?command=confirm_order&order=" + order.Oid;
                    string deleteUrl = "execute_command.htm?command=delete_order&order=" + order.Oid;

                    orderHtml = orderHtml.Replace("<!-- NUMBER -->", order.Number.ToString());
                    orderHtml = orderHtml.Replace("<!-- DATE -->", order.CreatedOn.ToString());
                    orderHtml = orderHtml.Replace("<!-- ENDUSERNAME -->", WebUtility.HtmlEncode(order.EndUserName));
                    orderHtml = orderHtml.Replace("<!-- PRICE -->", order.Price.ToString("C"));
                    orderHtml = orderHtml.Replace("<!-- PRODUCT -->", WebUtility.HtmlEncode(order.Products));
                    // Transfer orders have no image count here, so the column shows a dash.
                    orderHtml = orderHtml.Replace("<!-- QUANTITY -->", "-");
                    orderHtml = orderHtml.Replace("<!-- CONFIRM_URL -->", processUrl);
                    orderHtml = orderHtml.Replace("<!-- DELETE_URL -->", deleteUrl);
                    ordersHtml += orderHtml;
                }
            }

            // With nothing pending the marker is replaced by an empty string.
            html = html.Replace("<!-- ORDERS -->", ordersHtml);

            return new WebSiteHtmlPageProducer(html);
        }

        /// <summary>
        /// Reads a named file from the OrdersConfirmation resource folder as UTF-8 text. Disposing
        /// the reader also closes the resource stream.
        /// </summary>
        string GetContent(string res)
        {
            var uri = GetUri(res);

            //Ricaviamo lo stream collegato alla risorsa indicata.
            Stream stream = System.Windows.Application.GetResourceStream(uri).Stream;

            //Creiamo un lettore per lo stream.
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        Uri GetUri(string name)
        {
            // The ",,," authority refers to the application itself; the component path selects
            // this assembly's resources.
            return new Uri("pack://application:,,,/ValnoRa.DiLand.WindowsApp;component/WebSites/OrdersConfirmation/" + name);
        }

        /// <summary>
        /// A missing or unknown command matches no case and does nothing, and every path ends in
        /// the redirect. Delete marks the transfer order Cancelled instead of removing it.
        /// </summary>
        WebSitePageProducer OnExecuteCommand(HttpListenerRequest request)
        {
            string command = request.QueryString["command"];

            switch (command)
            {
                case "confirm_order":
                {                    
                    // int.Parse throws if the parameter is absent or not an integer, so the status
                    // change and the redirect are not reached.
                    int order = int.Parse(request.QueryString["order"]);                    
                    TransferOrder.ChangeStatus(order, TransferOrderStatus.Confirmed);
                    break;
                }
                case "delete_order":
                {                    
                    int order = int.Parse(request.QueryString["order"]);                    
                    TransferOrder.ChangeStatus(order, TransferOrderStatus.Cancelled);
                    break;
                }
        }

            return new WebSiteRedirectPageProducer("/index.htm");
        }

        /// <summary>
        /// process_order_line sets WaitForAction and wakes the order processor; delete_order_line
        /// only sets Cancelled, which also drops the line from OnDefault's filter. delete_order,
        /// unlike the line command, removes the Order object by key.
        /// </summary>
        WebSitePageProducer OnExecuteOrderCommand(HttpListenerRequest request)
        {
            string command = request.QueryString["command"];

            switch (command)
            {
                case "process_order":
                {                    
                    int order = int.Parse(request.QueryString["order"]);
                    DomainHelper.OnObject<Order>(order, obj => obj.Process());
                    
                    // The processor is woken after the change so its next pass sees the processed
                    // order.
                    DiLandApp.Core.Server.WakeUpOrderProcessor();
                    break;
                }
                case "delete_order":
                {                    
                    int order = int.Parse(request.QueryString["order"]);                    
                    DomainHelper.DeleteObjectByKey<Order>(order);
                    break;
                }
                case "process_order_line":
                {
                    int orderLine = int.Parse(request.QueryString["order_line"]);
                    DomainHelper.OnObject<OrderLine>(orderLine, obj => obj.Status = OrderLineStatus.WaitForAction);
                    DiLandApp.Core.Server.WakeUpOrderProcessor();
                    break;
                }
                case "delete_order_line":
                {
                    int orderLine = int.Parse(request.QueryString["order_line"]);                
                    DomainHelper.OnObject<OrderLine>(orderLine, obj => obj.Status = OrderLineStatus.Cancelled);
                    break;
                }
            }

            return new WebSiteRedirectPageProducer("/index.htm");
        }

        /// <summary>
        /// Returns the GlobalUniqueId of every reserved transfer order across all profiles, joined
        /// with no separator, as plain text; any other command returns empty text.
        /// </summary>
        WebSitePageProducer OnFunctions(HttpListenerRequest request)
        {
            string command = request.QueryString["command"];

            switch (command)
            {
                case "last_order_id":
                {
                    using (var session = new Session())
                    {
                        StringBuilder builder = new StringBuilder();

                        var orders = DomainHelper.GetAllTransferOrdersByStatus(session, TransferOrderStatus.Reserved);
                        foreach (var order in orders)
                            builder.Append(order.GlobalUniqueId);

                        return new WebSitePlainTextPageProducer(builder.ToString());
                    }
                }
                default:
                {
                    return new WebSitePlainTextPageProducer(string.Empty);
                }
            }
        }
    }
}
