/*
 * Serves a small web site that lets a user confirm or discard orders waiting for approval, and
 * exposes orders, statistics and printers as XML or JSON. GetPages binds each path to a handler.
 * The default page fills one HTML row template per waiting item, drawing from an INI confirmation
 * file, from unassigned order lines and from suspended transfer orders. Each row links to one of
 * the three execute_* paths, whose handlers change state in the INI file or the database and then
 * redirect to /index.htm. Templates are read as UTF-8 resources embedded in the application
 * assembly.
 */
namespace ValnoRa.DiLand.WindowsApp.WebSites
{
    using DevExpress.Xpo;
    using ValnoRa.Base;
    using ValnoRa.Base.Components;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
    using Org.Mentalis.Files;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Xml.Linq;

    internal class OrdersConfirmationWebSite : WebSite
    {
        /// <summary>
        /// The JSON and XML paths only read data, while the three execute_* paths change state and
        /// are the targets of the Confirm and Delete links that OnDefault writes into each row.
        /// </summary>
        protected override IEnumerable<WebSitePage> GetPages()
        {
            yield return new RelayWebSitePage("/orders.json", OnGetOrdersJson);
            yield return new RelayWebSitePage("/stats.json", OnGetStatsJson);
            yield return new RelayWebSitePage("/printers.json", OnGetPrintersJson);

            yield return new RelayWebSitePage("/orders.xml", OnGetOrders);
            yield return new RelayWebSitePage("/stats.xml", OnGetStats);
            yield return new RelayWebSitePage("/execute_command.htm", OnExecuteCommand);
            yield return new RelayWebSitePage("/execute_order_command.htm", OnExecuteOrderCommand);
            yield return new RelayWebSitePage("/execute_current_order_command.htm", OnExecuteCurrentOrderCommand);
        }

        protected override WebSitePageProducer OnDefault(HttpListenerRequest request)
        {
            // One session serves both the order query and the transfer order queries below.
            Session session = new Session();
            var orders = DomainHelper.GetOrders(session);

            var htmlTemplate = GetContent("OrdersConfirmationTemplate.htm");
            string orders_html = string.Empty;

            #region Current Order

            // The INI file describes a single order in its Data section; it gets a row only while
            // its Response key is empty or missing, so once OnExecuteCurrentOrderCommand writes a
            // response the row is gone on the next load.
            FileInfoEx currentOrderFile = DiLandApp.Core.FileSystemEntries.OrderConfirmationFile;
            if (currentOrderFile.Exists)
            {
                var ini = new IniReader(currentOrderFile.FullName);
                // A missing key falls back to an empty string, so an absent field renders blank.
                Func<string, string> getValue = (property) => ini.ReadString("Data", property, string.Empty);
                if (getValue("Response").IsNullOrEmpty())
                {
                    var html = GetContent("OrderLineTemplate.htm");
                    var conf_url = "execute_current_order_command.htm?response=Confirmed";
                    var del_url = "execute_current_order_command.htm?response=Canceled";

                    // Values from the file are free text and are HTML-encoded; the two URLs are
                    // fixed literals and are inserted raw.
                    html = html.Replace("<!-- NUMBER -->", WebUtility.HtmlEncode(getValue("Number")));
                    html = html.Replace("<!-- DATE -->", WebUtility.HtmlEncode(getValue("Date")));
                    html = html.Replace("<!-- ENDUSERNAME -->", WebUtility.HtmlEncode(getValue("EndUserName")));
                    html = html.Replace("<!-- ENDUSERROOMNUMBER -->", WebUtility.HtmlEncode(getValue("EndUserRoomNumber")));
                    html = html.Replace("<!-- ENDUSERCARD -->", WebUtility.HtmlEncode(getValue("EndUserCard")));
                    html = html.Replace("<!-- PRICE -->", WebUtility.HtmlEncode(getValue("Price")));
                    html = html.Replace("<!-- PRODUCT -->", WebUtility.HtmlEncode(getValue("Product")));
                    html = html.Replace("<!-- QUANTITY -->", WebUtility.HtmlEncode(getValue("Quantity")));
                    html = html.Replace("<!-- CONFIRM_URL -->", conf_url);
                    html = html.Replace("<!-- DELETE_URL -->", del_url);

                    orders_html += html;
                }
            }

            #endregion Current Order

            #region Pending Orders

            // Print Orders
            foreach (var o in orders)
            {
                // Only lines not yet packed into an envelope and not trashed count as waiting;
                // deleting a line from the page sets Trashed, which is what drops it from this
                // filter, and an order whose lines are all packed or trashed yields no rows.
                var order_lines = o.Lines.Where(x => x.OrderEnvelope == null && x.Status != OrderLineStatus.Trashed).ToList();

                if (order_lines.Count > 0)
                {
                    foreach (var l in order_lines)
                    {
                        var html = GetContent("OrderLineTemplate.htm");
                        // The line's Oid travels in the query string so OnExecuteOrderCommand can
                        // load that exact line.
                        var conf_url = "execute_order_command.htm?command=process_order_line&order_line=" + l.Oid;
                        var del_url = "execute_order_command.htm?command=delete_order_line&order_line=" + l.Oid;

                        html = html.Replace("<!-- NUMBER -->", o.DisplayedNumber.ToString());
                        html = html.Replace("<!-- DATE -->", o.Date.ToString());
                        html = html.Replace("<!-- ENDUSERNAME -->", WebUtility.HtmlEncode(o.EndUserName));
                        // OrDefault("") turns a missing room number or card into an empty cell.
                        html = html.Replace("<!-- ENDUSERROOMNUMBER -->", WebUtility.HtmlEncode(l.Order.EndUserRoomNumber.OrDefault("")));
                        html = html.Replace("<!-- ENDUSERCARD -->", WebUtility.HtmlEncode(l.Order.EndUserCard.OrDefault("")));
                        // The "C" format uses the current culture's currency, so 3.5 shows as
                        // $3.50 under en-US.
                        html = html.Replace("<!-- PRICE -->", WebUtility.HtmlEncode(l.Price.ToString("C")));
                        html = html.Replace("<!-- PRODUCT -->", WebUtility.HtmlEncode(l.Product.FullName));
                        // Quantity here is the line's total image count, not a stored field.
                        html = html.Replace("<!-- QUANTITY -->", l.CountTotalImages().ToString());
                        html = html.Replace("<!-- CONFIRM_URL -->", conf_url);
                        html = html.Replace("<!-- DELETE_URL -->", del_url);

                        orders_html += html;
                    }
                }
            }

            // Transfer Orders
            foreach (var outp in DomainHelper.GetOutputProfiles(session))
            {
                // Only Suspended transfer orders are listed, per output profile; confirming moves
                // one to Transferible and deleting moves it to Trashed, so either action removes
                // it from this list.
                foreach (var order in DomainHelper.GetTransferOrdersByStatus(session, outp.Oid, TransferOrderStatus.Suspended))
                {
                    var html = GetContent("OrderLineTemplate.htm");
                    var conf_url = "execute_command.htm?command=confirm_order&order=" + order.Oid;
                    var del_url = "execute_command.htm?command=delete_order&order=" + order.Oid;

                    html = html.Replace("<!-- NUMBER -->", order.Number.ToString());
                    html = html.Replace("<!-- DATE -->", order.CreatedOn.ToString());
                    html = html.Replace("<!-- ENDUSERNAME -->", WebUtility.HtmlEncode(order.EndUserName));
                    html = html.Replace("<!-- PRICE -->", WebUtility.HtmlEncode(order.Price.ToString("C")));
                    html = html.Replace("<!-- PRODUCT -->", WebUtility.HtmlEncode(order.Products));
                    // Transfer orders fill no room number or card, so those placeholders stay as
                    // HTML comments and show nothing; quantity is shown as a dash.
                    html = html.Replace("<!-- QUANTITY -->", "-");
                    html = html.Replace("<!-- CONFIRM_URL -->", conf_url);
                    html = html.Replace("<!-- DELETE_URL -->", del_url);

                    orders_html += html;
                }
            }

            #endregion Pending Orders

            // Rows appear in the order they were built: current order first, then order lines,
            // then transfer orders; with nothing waiting the placeholder becomes empty.
            htmlTemplate = htmlTemplate.Replace("<!-- ORDERS -->", orders_html);
            return new WebSiteHtmlPageProducer(htmlTemplate);
        }

        /// <summary>
        /// Reads a template from the assembly's resources through its pack URI and returns it as
        /// one UTF-8 string, so each call reads the resource afresh.
        /// </summary>
        private string GetContent(string res)
        {
            Uri uri = GetUri(res);

            var resource = System.Windows.Application.GetResourceStream(uri);

            using (var stream = new StreamReader(resource.Stream, Encoding.UTF8))
            {
                return stream.ReadToEnd();
            }
        }

        private Uri GetUri(string name)
        {
            return new Uri("pack://application:,,,/ValnoRa.DiLand.WindowsApp;component/" + "WebSites" + "/" + "OrdersConfirmation" + "/" + name);
        }

        /// <summary>
        /// Handles the links on transfer order rows; the order Oid comes from the "order" query
        /// value.
        /// </summary>
        private WebSitePageProducer OnExecuteCommand(HttpListenerRequest request)
        {
            switch (request.QueryString["command"])
            {
                case "confirm_order":
                    int confirm_order_oid = int.Parse(request.QueryString["order"]);
                    TransferOrder.ChangeStatus(confirm_order_oid, TransferOrderStatus.Transferible);
                    break;

                case "delete_order":
                    int oid = int.Parse(request.QueryString["order"]);
                    TransferOrder.ChangeStatus(oid, TransferOrderStatus.Trashed);
                    break;
            }

            // An unknown or missing command changes nothing but still redirects.
            return new WebSiteRedirectPageProducer("/index.htm");
        }

        /// <summary>
        /// Stores whatever response value arrives under Data/Response in the confirmation file; the
        /// page's links send Confirmed or Canceled, and any non-empty value hides the current order
        /// row.
        /// </summary>
        private WebSitePageProducer OnExecuteCurrentOrderCommand(HttpListenerRequest request)
        {
            var file = new IniReader(DiLandApp.Core.FileSystemEntries.OrderConfirmationFile.FullName);
            string response = request.QueryString["response"];
            file.Write("Data", "Response", response);

            return new WebSiteRedirectPageProducer("/index.htm");
        }

        /// <summary>
        /// Handles order and order line commands; the page itself only emits the two order line
        /// commands, while the two order commands are reachable by query string.
        /// </summary>
        private WebSitePageProducer OnExecuteOrderCommand(HttpListenerRequest request)
        {
            switch (request.QueryString["command"])
            {
                case "process_order":
                    int order_oid = int.Parse(request.QueryString["order"]);
                    DomainHelper.OnObject<Order>(order_oid, order => order.Process());
                    // The processor is woken after the state change so it sees the new state.
                    DiLandApp.Core.Server.WakeUpOrderProcessor();
                    break;

                case "delete_order":
                    int delete_order_oid = int.Parse(request.QueryString["order"]);
                    // delete_order removes the Order itself, whereas delete_order_line below only
                    // marks the line Trashed and keeps it.
                    DomainHelper.DeleteObjectByKey<Order>(delete_order_oid);
                    break;

                case "process_order_line":
                    int order_line_oid = int.Parse(request.QueryString["order_line"]);
                    // ReadyToProcess is the status set here before the processor is woken.
                    DomainHelper.OnObject<OrderLine>(order_line_oid, orderLine => orderLine.Status = OrderLineStatus.ReadyToProcess);
                    DiLandApp.Core.Server.WakeUpOrderProcessor();
                    break;

                case "delete_order_line":
                    int delete_order_line_oid = int.Parse(request.QueryString["order_line"]);
                    DomainHelper.OnObject<OrderLine>(delete_order_line_oid, orderLine => orderLine.Status = OrderLineStatus.Trashed);
                    break;

                default:
                    break;
            }
            return new WebSiteRedirectPageProducer("/index.htm");
        }

        private WebSitePageProducer OnFunctions(HttpListenerRequest request)
        {
            switch (request.QueryString["command"])
            {
                case "last_order_id":
                    using (Session session = new Session())
                    {
                        var sb = new StringBuilder();
                        foreach (var item in DomainHelper.GetAllTransferOrdersByStatus(session, TransferOrderStatus.Suspended))
                        {
                            sb.Append(item.GlobalUniqueId);
                        }
                        return new WebSitePlainTextPageProducer(sb.ToString());
                    }

                default:
                    break;
            }
            return new WebSitePlainTextPageProducer(string.Empty);
        }

        /// <summary>
        /// Builds a Data root with one child per order from ToApiNode; the nodes are made while the
        /// unit of work is still open, and the text is encoded after it closes.
        /// </summary>
        private WebSitePageProducer OnGetOrders(HttpListenerRequest request)
        {
            var root = new XElement("Data");
            using (var session = new UnitOfWork())
            {
                var orders = DomainHelper.GetOrders(session);
                foreach (var order in orders)
                {
                    var node = order.ToApiNode();
                    root.Add(node);
                }
            }
            var s = root.ToString();
            var bytes = Encoding.UTF8.GetBytes(s);
            return new WebSiteContentPageProducer(".xml", bytes);
        }

        /// <summary>
        /// Returns {"orders":[...]} where each order carries Oid, Number, Date, Status, Notes and
        /// Lines, and each line may carry Pages when includePages is set.
        /// </summary>
        private WebSitePageProducer OnGetOrdersJson(HttpListenerRequest request)
        {
            var includePages = false;
            var orderOid = 0;

            // Failed or absent values leave false and 0, and an orderOid of 0 means all orders;
            // ?orderOid=42 returns only order 42.
            bool.TryParse(request.QueryString["includePages"], out includePages);
            int.TryParse(request.QueryString["orderOid"], out orderOid);

            var result = new Dictionary<string, object>();
            var orders = new List<Dictionary<string, object>>();
            result["orders"] = orders;

            using (var session = new UnitOfWork())
            {
                ICollection<Order> ordersDomain = orderOid == 0
                    ? DomainHelper.GetOrders(session)
                    : new List<Order>() { session.GetObjectByKey<Order>(orderOid) };

                foreach (var order in ordersDomain)
                {
                    // Orders without lines are left out, even when asked for by orderOid.
                    if (order.Lines.Count == 0)
                    {
                        continue;
                    }

                    // Status is refreshed before it is read, so the reported value reflects the
                    // current state.
                    order.RefreshDryLabStatus(true);

                    var orderData = new Dictionary<string, object>()
                    {
                        {"Oid", order.Oid},
                        {"Number", order.Number},
                        {"Date", order.Date},
                        {"Status", order.DryLabStatus.ToString()},
                        {"Notes", order.Notes},
                    };
                    orders.Add(orderData);

                    var lines = new List<Dictionary<string, object>>();
                    orderData["Lines"] = lines;

                    foreach (var line in order.Lines.ToList())
                    {
                        // The print queue is read for each line, narrowed to this line's
                        // documents, and flattened to the Oids of pages still waiting to print.
                        var documents = PrinterQueueDocument.GetDocumentsToPrint(session, null);
                        var printerQueueDocuments = documents.Where(x => x.OrderLine.Oid == line.Oid).ToList();
                        var printerPageOids = printerQueueDocuments.SelectMany(x => x.GetPagesToPrint()).Select(x => x.Oid).ToList();

                        line.RefreshDryLabStatus(true);

                        var lineData = new Dictionary<string, object>()
                        {
                            { "Oid", line.Oid },
                            { "ProductType", line.Product.IxvonoCategory },
                            { "Product", line.Product.NameInCentimetersOrInches },
                            { "ProductFullName", line.IxvonoProductFullName },
                            { "ProductEanCode", line.Product.EanCode },
                            { "ProductCode", line.Product.ProductCode },
                            { "PaperType", line.PaperType.ToString() },
                            { "PaperMediaType", line.Product.PaperMediaType.ToString() },
                            { "Status", line.DryLabStatus.ToString() },
                            { "Notes", line.Notes },
                        };
                        lines.Add(lineData);

                        if (includePages)
                        {
                            var pages = new List<Dictionary<string, object>>();
                            lineData["Pages"] = pages;

                            // Pages are reported in Position order.
                            foreach (var page in line.Pages.OrderBy(x => x.Position).ToList())
                            {
                                var pageData = new Dictionary<string, object>
                                {
                                    { "Oid", page.Oid },
                                    { "FileName", page.FileName },
                                    { "Quantity", page.Quantity },
                                };
                                pages.Add(pageData);

                                // Paused always reports false and Ready always true; otherwise, if
                                // the line still has documents to print, a page counts as printed
                                // when its Oid is no longer queued, so with queued Oids {5, 7}
                                // page 6 is printed and page 5 is not; with no documents it stays
                                // false.
                                var printed = false;
                                if (line.DryLabStatus == DryLabStatus.Paused)
                                {
                                    printed = false;
                                }
                                else if (line.DryLabStatus == DryLabStatus.Ready)
                                {
                                    printed = true;
                                }
                                else if (line.HasDocumentsToPrint())
                                {
                                    printed = printerPageOids.Where(x => x == page.Oid).Count() == 0;
                                }

                                pageData["Printed"] = printed;
                            }
                        }
                    }
                }
            }

            {
                var json = result.ToJson();
                var bytes = Encoding.UTF8.GetBytes(json);
                return new WebSiteContentPageProducer(".json", bytes);
            }
        }

        /// <summary>
        /// Returns {"info":{...},"printers":[...]}, where info names the server application, its
        /// version and the machine, and each printer entry comes from IxvonoHelper for every
        /// printer type.
        /// </summary>
        private WebSitePageProducer OnGetPrintersJson(HttpListenerRequest request)
        {
            var result = new Dictionary<string, object>();

            var info = new Dictionary<string, object>();
            result["info"] = info;
            info["Server"] = DiLandApp.Core.PublicGetApplicationName();
            info["ServerVersion"] = DiLandApp.Core.ApplicationVersion;
            info["ServerName"] = Environment.MachineName;

            var printers = new List<Dictionary<string, object>>();
            result["printers"] = printers;

            foreach (var printer in IxvonoHelper.GetPrinters(IxvonoPrinterType.All))
            {
                var printerData = IxvonoHelper.GetPrintersDataDictionary(printer);
                printers.Add(printerData);
            }

            {
                var json = result.ToJson();
                var bytes = Encoding.UTF8.GetBytes(json);
                return new WebSiteContentPageProducer(".json", bytes);
            }
        }

        private WebSitePageProducer OnGetStats(HttpListenerRequest request)
        {
            var root = new XElement("Data");
            using (var session = new UnitOfWork())
            {
                // The collection covers every stored Stats object, with no filter.
                var stats = new XPCollection<Stats>(session);
                foreach (var stat in stats)
                {
                    var node = stat.ToApiNode();
                    root.Add(node);
                }
            }
            var s = root.ToString();
            var bytes = Encoding.UTF8.GetBytes(s);
            return new WebSiteContentPageProducer(".xml", bytes);
        }

        /// <summary>
        /// Returns {"stats":[...]} with one object per Stats record.
        /// </summary>
        private WebSitePageProducer OnGetStatsJson(HttpListenerRequest request)
        {
            var statsDict = new Dictionary<string, object>();
            var stats = new List<Dictionary<string, object>>();
            statsDict["stats"] = stats;

            using (var session = new UnitOfWork())
            {
                var allStats = new XPCollection<Stats>(session);
                foreach (var stat in allStats)
                {
                    var statData = new Dictionary<string, object>();
                    // Reflection picks only properties carrying StatsAttribute directly, with
                    // inherit set to false, so a property marked [Stats] named Total becomes
                    // "Total": its value, and unmarked properties are skipped.
                    var properties = stat.GetType().GetProperties();
                    foreach (var info in properties)
                    {
                        var attributesInfo = info.GetCustomAttributes(typeof(StatsAttribute), false);
                        if (attributesInfo != null && attributesInfo.Count() > 0)
                        {
                            statData[info.Name] = info.GetValue(stat, null);
                        }
                    }
                    stats.Add(statData);
                }
            }

            {
                var json = statsDict.ToJson();
                var bytes = Encoding.UTF8.GetBytes(json);
                return new WebSiteContentPageProducer(".json", bytes);
            }
        }
    }
}
