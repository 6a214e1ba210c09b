/*
 * Imports photo book orders from a folder tree. The given directory and each of its top-level
 * "*.order" subdirectories are tried one at a time. Each one gets its own unit of work, in which
 * PhotoBookPlusD.xml is read into an Order with its lines and images, and the folder's files are
 * copied to the order's image directory. Only orders that get built are committed and added to the
 * caller's collection. An exception is logged and moves the loop on to the next directory.
 */
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;


namespace ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities
{
    public class PhotoBookPlusDOrdersImportOrdersJobActivity : ImportOrdersJobActivity
    {
        #region ImportOrdersJobActivity Overrides

        public override void ImportOrdersFromDirectory(DirectoryInfoEx directory, ImportOrdersJobNextOperation nextOperation, ICollection<Order> importedOrders)
        {
            var orderDirectories = new List<string>();

            orderDirectories.Add(directory.FullName);
            // Only the first level is searched, so ".order" folders nested deeper are not visited.
            // The parent folder comes first in the list.
            orderDirectories.AddRange(Directory.GetDirectories(directory.FullName, "*.order",SearchOption.TopDirectoryOnly));

            foreach (var orderDirectory in orderDirectories)
            {
                try
                {
                    using (var unitOfWork = new UnitOfWork())
                    {
                        Order importedOrder = ImportOrderDirectory(unitOfWork, new DirectoryInfoEx(orderDirectory, true));
                        if (importedOrder != null)
                        {
                            // Commit comes only after the whole order is built. A failure anywhere
                            // before this leaves the order uncommitted and out of importedOrders.
                            unitOfWork.CommitChanges();
                            importedOrders.Add(importedOrder);
                        }
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error(exc);
                }
            }
        }

        private Product FindProduct(Session session, XElement node)
        {
            string name = node.GetAttributeValueOrDefault("Sys_Product_Name", string.Empty);
            string type = node.GetAttributeValueOrDefault("Sys_Product_Type", string.Empty);
            string outputProfileName = node.GetAttributeValueOrDefault("Sys_Product_OutputProfileName", string.Empty);
            string channelName = node.GetAttributeValueOrDefault("Sys_Product_OutputProfileChannelName", string.Empty);

            // Keeps products whose runtime type name, default output profile name and channel name
            // all match the line's attributes, ignoring case. Longer names are sorted first.
            var availableProducts = DomainHelper.GetAllProducts(session).OrderByDescending(x => x.Name.Length).Where(x =>
            {
                if (!string.Equals(x.GetType().Name, type, StringComparison.OrdinalIgnoreCase))
                    return false;
                if (!string.Equals(x.DefaultOutputProfileName, outputProfileName, StringComparison.OrdinalIgnoreCase))
                    return false;
                if (!string.Equals(x.DefaultOutputProfileChannelName, channelName, StringComparison.OrdinalIgnoreCase))
                    return false;
                return true;
            }).ToList();

            var product = availableProducts.FirstOrDefault(x =>
            {
                return string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase);
            });

            // An exact name match wins. Otherwise the candidate with the longest name is used. For
            // example, with candidates "Book Large" and "Book", the name "Book" returns "Book",
            // while "Album" returns "Book Large".
            if (product != null)
                return product;
            else
                return availableProducts.FirstOrDefault();
        }

        private Order ImportOrderDirectory(Session session, DirectoryInfoEx directory)
        {
            FileInfoEx orderFile = directory.GetChildFile("PhotoBookPlusD.xml");
            // A folder without the XML file yields null and is skipped silently, which is the
            // usual case for the parent directory.
            if (!orderFile.Exists)
                return null;

            var document = XDocument.Load(orderFile.FullName);
            Order order = new Order(session) { PriceList = Settings.GetSettings(session).DefaultPriceList, Status = OrderStatus.Completed };

            // An XDocument has a single root, so this loop runs at most once. If the root is not
            // named Order, the order is returned with no lines.
            foreach (XElement node in document.Elements("Order"))
            {
                order.SetPropertiesFromXElement(node);

                foreach (XElement lineNode in node.Element("Lines").Elements("OrderLine"))
                {
                    OrderLine orderLine = new OrderLine(session);
                    orderLine.SetPropertiesFromXElement(lineNode);
                    orderLine.Position = DomainHelper.GetNewOrderLinePriority();

                    //sistemo il tutto in base al product
                    orderLine.OriginalOrderNumber = order.Number;
                    // The product is looked up by attributes only when the line's own properties
                    // did not already set one.
                    if (orderLine.Product == null)
                        orderLine.Product = this.FindProduct(session, lineNode);

                    if (orderLine.Product == null)
                        throw new ApplicationException("Il prodotto non è stato trovato!");

                    orderLine.OutputProfileChannel = orderLine.Product.DefaultOutputProfileChannel;

                    foreach (XElement imgNode in lineNode.Elements("Images").Elements())
                    {
                        // Sys_Type holds a type name that Type.GetType must resolve to an
                        // OrderLineImage subclass. That subclass needs a constructor taking the
                        // session.
                        string imgType = imgNode.Attribute("Sys_Type").Value;
                        Type type = Type.GetType(imgType);
                        if (type == null || !typeof(OrderLineImage).IsAssignableFrom(type))
                            throw new ApplicationException("Il tipo di immagine non è valido!");
                        OrderLineImage image = (OrderLineImage)Activator.CreateInstance(type, new object[] { session });
                        image.SetPropertiesFromXElement(imgNode);
                        orderLine.Images.Add(image);
                    }

                    order.Lines.Add(orderLine);


                }

            }

            // The copying runs after all lines are built but before the caller commits.
            foreach (FileInfoEx imgFile in directory.GetFiles("*.jpg"))
                imgFile.CopyThroughtTo(order.FullImagesDirectory.GetChildFile(imgFile.Name).FullName);

            foreach (DirectoryInfoEx dir in directory.GetDirectories("*"))
                dir.CopyTo(order.FullImagesDirectory.GetChildDirectory(dir.Name).FullName);

            return order;
        }
        #endregion
    }
}
