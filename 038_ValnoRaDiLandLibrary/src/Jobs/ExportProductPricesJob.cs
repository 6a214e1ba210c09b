/*
 * Writes an XML file whose root Data element holds a ShippingMethodsReferences list, with one Name
 * and GlobalUniqueId pair per shipping method, followed by a Products element filled with each
 * product's price node from GetPricesExpNode. All data is read through one XPO session and saved
 * to destinationFile in one step at the end, replacing any existing file. The job reports neither
 * progress nor cancellation.
 */
using System.Threading;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Utils;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ExportProductPricesJob : Job
    {
        readonly FileInfoEx destinationFile;

        public ExportProductPricesJob(FileInfoEx destinationFile)
        {
            this.destinationFile = destinationFile;
        }

        public override bool CancellationSupported
        {
            get { return false; }
        }

        public override bool ProgressSupported
        {
            get { return false; }
        }

        protected override ApartmentState GetThreadApartmentState()
        {
            return ApartmentState.MTA;
        }

        protected override void OnExecute()
        {
            using (var session = new Session())
            {
                var root = new XElement("Data");

                var xShippingMethods = new XElement("ShippingMethodsReferences");

                foreach (var shippingMethod in new XPCollection<Domain.ShippingMethod>(session))
                {
                    xShippingMethods.Add(new XElement("ShippingMethodReference",
                        new XAttribute("Name", shippingMethod.Name),
                        new XAttribute("GlobalUniqueId", shippingMethod.GlobalUniqueId)));
                }

                root.Add(xShippingMethods);

                var xProducts = new XElement("Products");

                // Products is attached to root before it is filled; the price nodes added
                // afterwards are still part of the saved tree.
                root.Add(xProducts);

                var products = DomainHelper.GetAllProducts(session);

                foreach (var product in products)
                {
                    xProducts.Add(product.GetPricesExpNode());
                }

                root.Save(destinationFile.FullName);
            }
        }
    }
}
