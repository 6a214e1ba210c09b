using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities
{
    /// <summary>
    /// Imports the ".COM" order folders the DiLand output profile writes: Order.xml holds the
    /// order's values and its lines (with their images) under "Lines", each line naming its
    /// product by Sys_Product_Alias; the files beside it go to the order's images directory.
    /// </summary>
    public class DiLandOrdersImportOrdersJobActivity : OrderDirectoryImportOrdersJobActivity
    {
        private readonly bool verifyManifestIntegrity;

        /// <param name="verifyManifestIntegrity">When true, a folder is imported only once every
        /// file its Files.txt lists is there.</param>
        public DiLandOrdersImportOrdersJobActivity(bool verifyManifestIntegrity)
        {
            this.verifyManifestIntegrity = verifyManifestIntegrity;
        }

        protected override bool AcceptOrderDirectory(DirectoryInfoEx directory)
        {
            var orderFile = directory.GetChildFile("Order.xml");
            if (!directory.Extension.Equals(".COM", StringComparison.OrdinalIgnoreCase) || !orderFile.Exists || XDocument.Load(orderFile.FullName).Root.Element("Lines") == null)
                return false;

            var manifest = directory.GetChildFile("Files.txt");
            return !verifyManifestIntegrity || (manifest.Exists && File.ReadAllLines(manifest.FullName).Where(x => x.Length > 0).All(x => directory.GetChildFile(Path.GetFileName(x)).Exists));
        }

        protected override Order ImportOrderDirectory(Session session, DirectoryInfoEx directory)
        {
            var xOrder = XDocument.Load(directory.GetChildFile("Order.xml").FullName).Root;
            var order = new Order(session) { PriceList = Settings.GetSettings(session).DefaultPriceList, Status = OrderStatus.Completed };

            // The number written is the envelope's: one that is no integer is kept as RawNumber.
            var rawNumber = xOrder.GetAttributeValueOrDefault("Number", string.Empty);
            int number;
            if (!int.TryParse(rawNumber, out number))
            {
                order.RawNumber = rawNumber;
                xOrder.SetAttributeValue("Number", DomainHelper.GenerateNewOrderNumber());
            }
            order.SetPropertiesFromXElement(xOrder);

            foreach (var xLine in xOrder.Element("Lines").Elements())
            {
                var line = new OrderLine(session);
                line.SetPropertiesFromXElement(xLine);
                line.Position = DomainHelper.GetNewOrderLinePriority();
                line.OriginalOrderNumber = order.Number;
                var alias = xLine.GetAttributeValueOrDefault("Sys_Product_Alias", string.Empty);
                line.Product = DomainHelper.FindProductByAlias(session, alias);
                if (line.Product == null)
                    throw new ApplicationException("Il prodotto con codice " + alias + " non è stato trovato!");
                line.OutputProfileChannel = line.Product.DefaultOutputProfileChannel;

                foreach (var xImage in xLine.Elements("Images").Elements())
                {
                    Type type = Type.GetType(xImage.Attribute("Sys_Type").Value);
                    if (type == null || !typeof(OrderLineImage).IsAssignableFrom(type))
                        throw new ApplicationException("Il tipo di immagine non è valido!");
                    var image = (OrderLineImage)Activator.CreateInstance(type, new object[] { session });
                    image.SetPropertiesFromXElement(xImage);
                    line.Images.Add(image);
                }
                order.Lines.Add(line);
            }

            foreach (FileInfoEx file in directory.GetFiles("*").Where(x => x.Name != "Order.xml" && x.Name != "Files.txt"))
                file.CopyThroughtTo(order.FullImagesDirectory.GetChildFile(file.Name).FullName);

            return order;
        }
    }
}
