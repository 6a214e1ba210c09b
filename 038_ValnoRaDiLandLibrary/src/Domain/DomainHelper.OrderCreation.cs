using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base.Configuration;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.PrinterDriver;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Queries of the order-creation screens (040).
    /// </summary>
    public static partial class DomainHelper
    {
        private static List<PassportPhotoCountry> cachedInternationalPassportPhotos;

        /// <summary>
        /// The easy-print text in the language ("it", "en-US", ...) from diland_texts.xml of the
        /// easy-print folder; the text itself when it has no translation there.
        /// </summary>
        public static string GetEasyPrintText(string text, string language)
        {
            var file = DiLandRepository.Current.EasyPrintDirectory.GetChildFile("diland_texts.xml");
            if (!file.Exists || string.IsNullOrEmpty(text) || language == null || language.Length < 2)
                return text;
            var attribute = char.ToUpperInvariant(language[0]) + language.Substring(1, 1).ToLowerInvariant();
            var element = XElement.Load(file.FullName).Elements("Text").FirstOrDefault(x => text.Equals((string)x.Attribute("Value"), StringComparison.OrdinalIgnoreCase));
            var translation = element == null ? null : (string)element.Attribute(attribute);
            return string.IsNullOrEmpty(translation) ? text : translation;
        }

        /// <summary>
        /// Whether a transfer order still waits to be transferred.
        /// </summary>
        public static bool ThereArePendingTrasferOrders(Session session)
        {
            return GetAllTransferOrdersByStatus(session, TransferOrderStatus.Transferible).Count > 0;
        }

        /// <summary>
        /// Whether any object of the domain class of that name is stored.
        /// </summary>
        public static bool ThereAreRows(string className)
        {
            var type = typeof(DomainHelper).Assembly.GetTypes().FirstOrDefault(x => x.Name == className && typeof(DomainObject).IsAssignableFrom(x));
            if (type == null)
                return false;
            using (var session = new Session())
            {
                return new XPCollection(session, type).Count > 0;
            }
        }

        public static bool AnyPrinterDriver<T>() where T : ValnoRa.DiLand.Interfaces.PrinterDriver
        {
            using (var session = new Session())
            {
                return GetOutputProfiles(session).OfType<PrinterDriverOutputProfile>().Any(x => x.GetPrinterDriver() is T);
            }
        }

        /// <summary>
        /// The regions of the specific cultures, one per two-letter code.
        /// </summary>
        public static List<RegionInfoEx> GetCalendarRegions()
        {
            return GetProductCultures().Select(x => new RegionInfoEx(x.Name)).GroupBy(x => x.TwoLetterISORegionName).Select(x => x.First()).ToList();
        }

        /// <summary>
        /// The cultures a product can be made in: every specific culture (several per language).
        /// </summary>
        public static IEnumerable<System.Globalization.CultureInfo> GetProductCultures()
        {
            return System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures);
        }

        /// <summary>
        /// The countries of the passport photos file: each element of its root with a Country and a
        /// Document is a document of that country, its attributes the document's props. A missing
        /// file gives none.
        /// </summary>
        public static List<PassportPhotoCountry> GetInternationalPassportPhotos(string file, Func<PassportPhotoCountry, bool> filter = null)
        {
            var countries = new List<PassportPhotoCountry>();
            if (!File.Exists(file))
                return countries;
            foreach (var element in XElement.Load(file).Elements().Where(x => x.Attribute("Country") != null && x.Attribute("Document") != null))
            {
                string name = element.Attribute("Country").Value;
                var country = countries.FirstOrDefault(x => x.EnglishName == name);
                if (country == null)
                    countries.Add(country = new PassportPhotoCountry(name));
                var props = new Props();
                foreach (var attribute in element.Attributes())
                    props.SetProperty(attribute.Name.LocalName, attribute.Value);
                country.Documents.Add(new PassportPhotoDocument(element.Attribute("Document").Value, props));
                if ((bool?)element.Attribute("Default") == true)
                    country.IsDefault = true;
            }

            return filter == null ? countries : countries.Where(filter).ToList();
        }

        /// <summary>
        /// The country and document an order line's passport photos params (Country, Document)
        /// name in the passport photos file; null when the file has no such document.
        /// </summary>
        public static InternationalPassportPhotoPair GetInternationalPassportPhotoPair(string parameters, string file)
        {
            var props = Props.Parse(parameters);
            string countryName = props.GetProperty<string>("Country", string.Empty);
            string documentName = props.GetProperty<string>("Document", string.Empty);
            var country = GetInternationalPassportPhotosOrCache(false, file).FirstOrDefault(x => x.EnglishName == countryName);
            var document = country == null ? null : country.Documents.FirstOrDefault(x => x.DisplayName == documentName);
            return document == null ? null : new InternationalPassportPhotoPair(country, document);
        }

        /// <summary>
        /// The file is read once and kept; reload reads it again.
        /// </summary>
        public static List<PassportPhotoCountry> GetInternationalPassportPhotosOrCache(bool reload, string file)
        {
            if (reload || cachedInternationalPassportPhotos == null)
                cachedInternationalPassportPhotos = GetInternationalPassportPhotos(file);
            return cachedInternationalPassportPhotos;
        }

        /// <summary>
        /// The order the unlock barcode printed on its receipt belongs to (its Barcode), or null.
        /// </summary>
        public static Order GetOrderByUnlockBarcode(Session session, string barcode)
        {
            return GetOrders(session).FirstOrDefault(x => string.Equals(x.Barcode, barcode, StringComparison.OrdinalIgnoreCase));
        }

        public static Order GetOrderBySearchBarcode(Session session, string barcode)
        {
            return GetOrders(session).FirstOrDefault(x => string.Equals(x.BarcodeForSearch, barcode, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The order downloaded from the DiLand web site whose web number is the barcode, or null.
        /// </summary>
        public static Order GetDiLandWebOrderByBarcode(Session session, string barcode)
        {
            return GetOrders(session).FirstOrDefault(x => x.OrderSource == OrderSource.DiLand && string.Equals(x.ExternalOrderNumber, barcode, StringComparison.OrdinalIgnoreCase));
        }

        public static Order GetSolnovexOrderByBarcode(Session session, string barcode)
        {
            return GetSolnovexOrders(session).FirstOrDefault(x => string.Equals(x.SolnovexBarcode, barcode, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The product whose key (Oid) the text holds; null when none.
        /// </summary>
        public static Product GetProductByKeyAsString(Session session, string key)
        {
            int oid;
            return int.TryParse(key, out oid) ? session.GetObjectByKey<Product>(oid) : null;
        }

        /// <summary>
        /// Makes sure the folder exists and is a monitored hot folder, with its subfolders by
        /// channel when asked.
        /// </summary>
        public static void InitializeSingleHotFolder(string directory, bool createSubfoldersByChannels)
        {
            using (var uow = new UnitOfWork())
            {
                var folder = OrderMonitoringFolder.FindByDirectory(uow, directory) ?? new OrderMonitoringFolder(uow) { Directory = directory };
                Directory.CreateDirectory(directory);
                if (createSubfoldersByChannels)
                {
                    folder.CreateSubfoldersByChannels(!ShowNameInInches);
                }

                uow.CommitChanges();
            }
        }

        public static Order GetOrderByGlobalUniqueId(Session session, Guid globalUniqueId)
        {
            return session.FindObject<Order>(new BinaryOperator("GlobalUniqueId", globalUniqueId));
        }

        /// <summary>
        /// The prices of photos sent from home are shown where the SelvaLor order service, that
        /// brings them, is in use.
        /// </summary>
        public static bool ShowPhotosFromHomePrices()
        {
            return IsSelvaLorEnabled();
        }

        /// <summary>
        /// The order with this barcode and Solnovex password; null when none has both.
        /// </summary>
        public static Order GetOrderByBarcodeAndSolnovexPassword(Session session, string barcode, string password)
        {
            return new XPCollection<Order>(session).FirstOrDefault(x => x.Barcode == barcode && x.SolnovexPassword == password);
        }

        public static ICollection<OrderEnvelope> GetOrderEnvelopes(Session session)
        {
            return new XPCollection<OrderEnvelope>(session).ToList();
        }

        public static ICollection<OrderEnvelope> GetOrderEnvelopesByStatus(Session session, OrderEnvelopeStatus status)
        {
            return new XPCollection<OrderEnvelope>(session, new BinaryOperator("Status", status)).ToList();
        }

        /// <summary>
        /// The orders not trashed whose number or end user (name, e-mail, phone) holds the text,
        /// newest first; an empty text gives them all.
        /// </summary>
        public static ICollection<Order> SearchOrders(Session session, string text)
        {
            var orders = new XPCollection<Order>(session).Where(x => x.Status != OrderStatus.Trashed);
            if (!string.IsNullOrEmpty(text))
            {
                orders = orders.Where(x => string.Join(" ", x.DisplayedNumber, x.EndUserName, x.EndUserEmail, x.EndUserPhone).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            return orders.OrderByDescending(x => x.Date).ToList();
        }

        public static bool ThereAreIssuesOnConnectedPrinters()
        {
            using (var session = new Session())
            {
                return GetOutputProfiles(session).Any(x => x.ThereAreIssuesOnConnectedPrinters());
            }
        }
    }
}
