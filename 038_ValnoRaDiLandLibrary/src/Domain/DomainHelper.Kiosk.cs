using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The kiosk application's (046) queries and upkeep of the domain: orders, output profiles,
    /// printer queue pages and the statistics of errors.
    /// </summary>
    public static partial class DomainHelper
    {
        /// <summary>
        /// The connected IXVONO printers BramerenLab activates with.
        /// </summary>
        public static int NumberOfBramerenLabActivationPrinter
        {
            get { return IxvonoHelper.GetPrinters(IxvonoPrinterType.All).Count(x => x.IsBramerenLabActivationPrinter); }
        }

        public static void AddQualanexProducts(DirectoryInfoEx directory)
        {
            // The product data files left in the importing folder are imported, then removed.
            foreach (var file in directory.GetFiles("*.zip"))
            {
                new ImportDataJob(file, true).Execute();
            }
        }

        public static bool AnyOutputProfile<T>() where T : OutputProfile
        {
            return ExistsOutputProfile<T>();
        }

        /// <summary>
        /// The completed orders whose pages are all printed are removed, as the purge of old
        /// orders removes them.
        /// </summary>
        public static void ArchiveAllPrintedOrders()
        {
            using (var uow = new UnitOfWork())
            {
                foreach (var order in GetOrdersByPrinterQueueDocumentsPrintedStatus(uow, true).Where(x => x.Status == OrderStatus.Completed && x.CanArchive()).ToList())
                {
                    order.Delete();
                }
                uow.CommitChanges();
            }
        }

        public static void DeleteAllOrders()
        {
            using (var uow = new UnitOfWork())
            {
                foreach (var order in GetOrders(uow).ToList())
                {
                    order.Delete();
                }
                uow.CommitChanges();
            }
        }

        public static void DeleteObjectByKey<T>(int oid) where T : DomainObject
        {
            OnObject<T>(oid, x => x.Delete());
        }

        /// <summary>
        /// Envelopes left in processing when the program stopped are queued again.
        /// </summary>
        public static void EnqueueProcessingOrderEnvelopes()
        {
            using (var uow = new UnitOfWork())
            {
                foreach (var envelope in new XPCollection<OrderEnvelope>(uow, new BinaryOperator("Status", OrderEnvelopeStatus.Processing)).ToList())
                {
                    envelope.Status = OrderEnvelopeStatus.Queued;
                }
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// Each output profile corrects the parameters it knows at start (OutputProfile.FixSomeParameters).
        /// </summary>
        public static void FixSomeParameters()
        {
            using (var uow = new UnitOfWork())
            {
                foreach (var outputProfile in uow.GetOutputProfiles())
                {
                    outputProfile.FixSomeParameters();
                }
                uow.CommitChanges();
            }
        }

        public static ICollection<TransferOrder> GetAllTransferOrdersByStatus(Session session, TransferOrderStatus status)
        {
            return new XPCollection<TransferOrder>(session, new BinaryOperator("Status", status));
        }

        /// <summary>
        /// The channel the ticket product prints on.
        /// </summary>
        public static OutputProfileChannel GetDefaultTicketChannel(Session session)
        {
            var ticketProduct = Settings.GetSettings(session).TicketProduct;
            return ticketProduct != null ? ticketProduct.DefaultOutputProfileChannel : null;
        }

        /// <summary>
        /// The print product whose paper has the given side (the short or the long one) in mm and
        /// whose proportions come closest to the photo's; null when no paper has that side.
        /// </summary>
        public static Product FindBestProductByWidth(Session session, System.Windows.Size pixelSize, int widthInMm, bool isShortSide)
        {
            var photoRatio = Math.Max(pixelSize.Width, pixelSize.Height) / Math.Max(1, Math.Min(pixelSize.Width, pixelSize.Height));
            return new XPCollection<Products.PrintProduct>(session)
                .Where(x => !x.IsSystem && !x.IsDeleted && x.DefaultOutputProfileChannel != null)
                .Select(x => new { Product = x, Long = x.DefaultOutputProfileChannel.LongerSideInMm, Short = Math.Min(x.DefaultOutputProfileChannel.MinWidthInMm, x.DefaultOutputProfileChannel.MinHeightInMm) })
                .Where(x => x.Short > 0 && (int)Math.Round(isShortSide ? x.Short : x.Long) == widthInMm)
                .OrderBy(x => Math.Abs(x.Long / x.Short - photoRatio))
                .Select(x => (Product)x.Product)
                .FirstOrDefault();
        }

        /// <summary>
        /// The print products activated in the price list.
        /// </summary>
        public static ICollection<Product> GetPrintProducts(Session session, PriceList priceList)
        {
            return new XPCollection<Products.PrintProduct>(session).Where(x => !x.IsSystem && x.Visibilities.Any(v => v.PriceList == priceList && v.Activated)).Cast<Product>().ToList();
        }

        /// <summary>
        /// The print products activated in the price list for that photo source.
        /// </summary>
        public static IList<Product> GetPrintProducts(Session session, PriceList priceList, PhotoSource photoSource)
        {
            return new XPCollection<Products.PrintProduct>(session).Where(x => !x.IsSystem && x.Visibilities.Any(v => v.PriceList == priceList && v.PhotoSource == photoSource && v.Activated)).Cast<Product>().ToList();
        }

        /// <summary>
        /// A new barcode of the kiosk's twelve digits, as orders get (GeneratedBarcode), which is
        /// the length the code entry steps read back.
        /// </summary>
        public static string GetRandomBarcode(string prefix)
        {
            return GeneratedBarcode.GenerateRandomBarcode(prefix);
        }

        public static ICollection<TransferOrder> GetTransferOrdersByStatus(Session session, int outputProfileOid, TransferOrderStatus status)
        {
            return new XPCollection<TransferOrder>(session, new GroupOperator(GroupOperatorType.And, new CriteriaOperator[] { new BinaryOperator("OutputProfile.Oid", outputProfileOid), new BinaryOperator("Status", status) }));
        }

        /// <summary>
        /// The SelvaLor order service is in use when a SelvaLor output profile exists.
        /// </summary>
        public static bool IsSelvaLorEnabled()
        {
            return AnyOutputProfile<OutputProfiles.SelvaLor.SelvaLorOutputProfile>();
        }

        /// <summary>
        /// Runs the action on the object with the key and saves it; nothing when there is none.
        /// </summary>
        public static void OnObject<T>(int oid, Action<T> action) where T : DomainObject
        {
            using (var uow = new UnitOfWork())
            {
                var obj = uow.GetObjectByKey<T>(oid);
                if (obj != null)
                {
                    action(obj);
                    uow.CommitChanges();
                }
            }
        }

        public static void RefreshOutputProfiles()
        {
            using (var uow = new UnitOfWork())
            {
                foreach (var outputProfile in GetOutputProfiles(uow))
                {
                    outputProfile.Refresh();
                }
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// The error is kept in the statistics, for the next upload.
        /// </summary>
        public static void RegisterException(Exception exception)
        {
            using (var uow = new UnitOfWork())
            {
                new StatsException(uow) { Exception = exception.ToString() };
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// The products activated in the price list for the photo source.
        /// </summary>
        public static ICollection<Product> GetProducts(this Session session, PriceList priceList, PhotoSource photoSource)
        {
            return new XPCollection<Product>(session).Where(x => !x.IsSystem && x.Visibilities.Any(v => v.PriceList == priceList && v.PhotoSource == photoSource && v.Activated)).ToList();
        }

        /// <summary>
        /// The product paper type of the same paper; Undefined gives Manual (no fixed paper).
        /// </summary>
        public static ProductPaperType ConvertPaperTypeToProductPaperType(PaperType paperType)
        {
            return (ProductPaperType)(int)paperType;
        }

        /// <summary>
        /// One element per country the system knows, with its EnglishName and two-letter Code, by name.
        /// </summary>
        public static IEnumerable<System.Xml.Linq.XElement> GetAllCountries()
        {
            return System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures)
                .Select(x => new System.Globalization.RegionInfo(x.Name)).GroupBy(x => x.EnglishName).Select(x => x.First()).OrderBy(x => x.EnglishName)
                .Select(x => new System.Xml.Linq.XElement("Country", new System.Xml.Linq.XAttribute("EnglishName", x.EnglishName), new System.Xml.Linq.XAttribute("Code", x.TwoLetterISORegionName)));
        }

        public static bool IsValidProductFrame(Product product, ProductFrame frame)
        {
            return product.IsValidProductFrame(frame);
        }

        /// <summary>
        /// Confirms a pending order by its number, so the order processor prints it.
        /// </summary>
        public static void ProcessOrderByNumber(int number)
        {
            using (var uow = new UnitOfWork())
            {
                var order = uow.FindObject<Order>(new BinaryOperator("Number", number));
                if (order != null && order.Status == OrderStatus.Pending)
                {
                    order.Status = OrderStatus.Completed;
                    uow.CommitChanges();
                }
            }
        }

        public static bool ThereAreIssuesOnPrintingPrinters()
        {
            using (var session = new Session())
            {
                return GetOutputProfiles(session).Any(x => x.ThereAreIssuesOnPritingPrinters());
            }
        }

        public static bool SupportsEmailMarketing()
        {
            using (var session = new Session())
            {
                return GetOutputProfiles(session).Any(x => x.SupportsEmailMarketing);
            }
        }

        /// <summary>
        /// Envelopes waiting for or being processed.
        /// </summary>
        public static bool ThereArePendingOperations()
        {
            using (var session = new Session())
            {
                return new XPCollection<OrderEnvelope>(session, new GroupOperator(GroupOperatorType.Or, new CriteriaOperator[] { new BinaryOperator("Status", OrderEnvelopeStatus.Queued), new BinaryOperator("Status", OrderEnvelopeStatus.Processing) })).Any();
            }
        }

        /// <summary>
        /// Pages the IXVONO printers reported printed count as printed.
        /// </summary>
        public static void UpdateIxvonoPrinterQueueDocumentPages()
        {
            UpdatePrinterQueueDocumentPages("IxvonoPrinted");
        }

        /// <summary>
        /// Pages the printer drivers reported printed count as printed.
        /// </summary>
        public static void UpdatePrinterDriverPrinterQueueDocumentPages()
        {
            UpdatePrinterQueueDocumentPages("PrinterDriverPrinted");
        }

        private static void UpdatePrinterQueueDocumentPages(string printedByDevice)
        {
            using (var uow = new UnitOfWork())
            {
                foreach (var page in new XPCollection<PrinterQueueDocumentPage>(uow, new GroupOperator(GroupOperatorType.And, new CriteriaOperator[] { new BinaryOperator(printedByDevice, true), new BinaryOperator("Printed", false) })).ToList())
                {
                    page.Printed = true;
                }
                uow.CommitChanges();
            }
        }
    }
}
