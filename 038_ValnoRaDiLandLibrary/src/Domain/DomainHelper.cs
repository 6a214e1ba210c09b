using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Queries and counters the domain shares: numbers for orders, envelopes, queues and event
    /// photos (kept in the settings, each drawn in its own unit of work), the lookups of products,
    /// profiles, orders and events, and the names of sizes in centimetres or inches.
    /// </summary>
    public static partial class DomainHelper
    {
        private static readonly object numbersLock = new object();

        /// <summary>
        /// The sizes of prints by their names in centimetres and in inches.
        /// </summary>
        private static readonly string[,] sizeNames =
        {
            { "9x13", "3.5x5" }, { "10x10", "4x4" }, { "10x13", "4x5" }, { "10x15", "4x6" }, { "13x13", "5x5" }, { "13x18", "5x7" },
            { "15x15", "6x6" }, { "15x20", "6x8" }, { "15x21", "6x8" }, { "20x20", "8x8" }, { "20x25", "8x10" }, { "20x30", "8x12" },
            { "25x38", "10x15" }, { "30x30", "12x12" }, { "30x40", "12x16" }, { "30x45", "12x18" }, { "40x50", "16x20" }, { "40x60", "16x24" },
            { "50x70", "20x28" }, { "50x75", "20x30" }, { "60x90", "24x36" }
        };

        /// <summary>
        /// The date searches read as "no date".
        /// </summary>
        public static readonly DateTime NullDateTime = new DateTime(1900, 1, 1);

        /// <summary>
        /// Keys of the printer queue pages printed in this run of the program.
        /// </summary>
        public static readonly HashSet<int> PrintedPrinterQueueDocumentPages = new HashSet<int>();

        /// <summary>
        /// Whether products are named by their sizes in inches instead of centimetres.
        /// </summary>
        public static bool ShowNameInInches { get; set; }

        public static PaperType ConvertPartialMattePaperTypeToPaperType(this PartialMattePaperType partialMattePaperType)
        {
            switch (partialMattePaperType)
            {
                case PartialMattePaperType.Matte:
                    return PaperType.Matte;
                case PartialMattePaperType.FineMatte:
                    return PaperType.FineMatte;
                default:
                    return PaperType.Undefined;
            }
        }

        public static T FindByReplicationId<T>(Session session, string replicationId)
        {
            return session.FindObject<T>(new BinaryOperator("ReplicationId", new Guid(replicationId)));
        }

        /// <summary>
        /// The product with the name, or with the alias, ignoring case.
        /// </summary>
        public static Product FindProductByAlias(Session session, string alias)
        {
            Product product = GetAllProducts(session).FirstOrDefault(x => String.Equals(x.Name, alias, StringComparison.OrdinalIgnoreCase));
            if (product == null)
            {
                var found = new XPCollection<ProductAlias>(session).FirstOrDefault(x => String.Equals(x.Alias, alias, StringComparison.OrdinalIgnoreCase));
                product = found == null ? null : found.Product;
            }
            return product;
        }

        public static Queue<int> GenerateEnvelopeNumbers(int count)
        {
            return GenerateNumbers(count, x => x.LastOrderEnvelopeNumber, (x, value) => x.LastOrderEnvelopeNumber = value);
        }

        /// <summary>
        /// The next numbers of the photos of a group of an event, from the group's counter.
        /// </summary>
        public static Queue<int> GenerateEventPhotoNumbers(object eventKey, string group, int count)
        {
            lock (numbersLock)
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    var @event = unitOfWork.GetObjectByKey<Event>(eventKey);
                    var counter = @event.GroupCounters.FirstOrDefault(x => String.Equals(x.Group, group ?? String.Empty, StringComparison.OrdinalIgnoreCase));
                    if (counter == null)
                    {
                        counter = new EventPhotoAcquisitionGroupCounter(unitOfWork) { Group = group ?? String.Empty };
                        @event.GroupCounters.Add(counter);
                    }
                    var result = new Queue<int>();
                    for (int i = 0; i < count; i++)
                    {
                        counter.LastNumber++;
                        result.Enqueue(counter.LastNumber);
                    }
                    unitOfWork.CommitChanges();
                    return result;
                }
            }
        }

        public static int GenerateNewOrderNumber()
        {
            return GenerateNumbers(1, x => x.LastOrderNumber, (x, value) => x.LastOrderNumber = value).Dequeue();
        }

        /// <summary>
        /// A copy of the object with its aggregated parts, under new ids.
        /// </summary>
        public static T Duplicate<T>(this T domainObject) where T : DomainObject
        {
            return (T)domainObject.Clone(true);
        }

        /// <summary>
        /// One more than the highest daily number of today's orders, from 1 each day.
        /// </summary>
        public static string GenerateNewDailyOrderNumber()
        {
            lock (numbersLock)
            {
                using (var session = new Session())
                {
                    var todays = new XPCollection<Order>(session, new BinaryOperator("Date", DateTime.Today, BinaryOperatorType.GreaterOrEqual));
                    int last = 0;
                    foreach (var order in todays)
                    {
                        int number;
                        if (int.TryParse(order.DailyNumber, out number))
                        {
                            last = Math.Max(last, number);
                        }
                    }
                    return (last + 1).ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// The paper type of the same name; Manual names none and throws.
        /// </summary>
        public static PaperType ConvertProductPaperTypeToPaperType(ProductPaperType productPaperType)
        {
            return (PaperType)Enum.Parse(typeof(PaperType), productPaperType.ToString());
        }

        public static ICollection<Product> GetAllProducts(this Session session)
        {
            return new XPCollection<Product>(session).ToList();
        }

        /// <summary>
        /// The copy number for a new copy of the photo: one above the highest of the photos with
        /// its number in the acquisition group.
        /// </summary>
        public static int GetCopyNumber(Session session, string group, int number)
        {
            var copies = new XPCollection<EventPhoto>(session).Where(x => x.Number == number && x.PhotoAcquisition != null && x.PhotoAcquisition.Group == group).ToList();
            return copies.Count == 0 ? 0 : copies.Max(x => x.CopyNumber) + 1;
        }

        /// <summary>
        /// Snap books are made on a LuminSys lab: one must be configured.
        /// </summary>
        public static bool CanCreateLuminSysProducts()
        {
            return ExistsOutputProfile<ValnoRa.DiLand.Library.Domain.OutputProfiles.LuminSys.LuminSysOutputProfile>();
        }

        public static bool ExistsOutputProfile<T>() where T : OutputProfile
        {
            using (var session = new Session())
            {
                return GetOutputProfiles(session).OfType<T>().Any();
            }
        }

        /// <summary>
        /// True when a channel of a configured output profile prints both sides.
        /// </summary>
        public static bool SupportsDuplexPrinting()
        {
            using (var session = new Session())
            {
                return GetOutputProfiles(session).SelectMany(x => x.Channels).Any(x => x.IsDuplex);
            }
        }

        public static bool IsSQLite()
        {
            return DiLandRepository.Current.IsSQLite;
        }

        /// <summary>
        /// Loads the catalogue (products, output profiles and their channels) into the session at
        /// once, so the screens of the order do not wait on the database one object at a time.
        /// </summary>
        public static void PreloadData(Session session)
        {
            foreach (OutputProfile profile in GetOutputProfiles(session))
            {
                profile.Channels.ToList();
            }

            GetAllProducts(session);
        }

        public static ICollection<Product> GetAutoProducts(Session session)
        {
            return GetAllProducts(session).Where(x => x.OutputProfileChannelMode == ProductOutputProfileChannelMode.Auto).ToList();
        }

        public static Event GetCurrentEvent(this Session session)
        {
            return Settings.GetSettings(session).CurrentEvent;
        }

        /// <summary>
        /// Where the photo of the given page (from 1) sits in an EasyPrint design: the box round the
        /// transparent pixels of the design's foreground (product_graphics§mg page.png), in the 780x340
        /// units of the design surface. Rect.Empty when there is no such image or it has no transparent
        /// pixel.
        /// </summary>
        public static System.Windows.Rect GetEasyPrintImagePosition(string product, string graphics, int page)
        {
            var file = DiLandRepository.Current.EasyPrintDirectory.GetChildFile(product + "_" + graphics + "§mg" + page + ".png");
            if (!file.Exists)
            {
                return System.Windows.Rect.Empty;
            }
            using (var bitmap = new System.Drawing.Bitmap(file.FullName))
            {
                int left = bitmap.Width, top = bitmap.Height, right = -1, bottom = -1;
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        if (bitmap.GetPixel(x, y).A == 0)
                        {
                            left = Math.Min(left, x);
                            top = Math.Min(top, y);
                            right = Math.Max(right, x);
                            bottom = Math.Max(bottom, y);
                        }
                    }
                }
                if (right < 0)
                {
                    return System.Windows.Rect.Empty;
                }
                double scaleX = 780.0 / bitmap.Width, scaleY = 340.0 / bitmap.Height;
                return new System.Windows.Rect(left * scaleX, top * scaleY, (right - left + 1) * scaleX, (bottom - top + 1) * scaleY);
            }
        }

        public static ICollection<EventPhotoAcquisition> GetEventPhotoAcquisitionsToPurge(Session session, TimeSpan interval)
        {
            DateTime limit = DateTime.Now - interval;
            return new XPCollection<EventPhotoAcquisition>(session).Where(x => x.CreatedOn < limit).ToList();
        }

        /// <summary>
        /// The frames and ID photo card graphics whose images are still to be measured.
        /// </summary>
        public static ICollection<IGraphicItemToPrepare> GetGraphicItemsToPrepare(Session session)
        {
            var result = new List<IGraphicItemToPrepare>();
            result.AddRange(new XPCollection<StandardProductFrame>(session).Where(x => x.HasToPrepare));
            result.AddRange(new XPCollection<IDPhotoCardGraphic>(session).Where(x => x.HasToPrepare));
            return result;
        }

        /// <summary>
        /// The name with its sizes in inches (inches) or as it is, for example "Print 10x15" gives
        /// "Print 4x6" in inches.
        /// </summary>
        public static string GetNameInCentimetersOrInches(string name, bool inches)
        {
            return inches ? ReplaceSizes(name, 0, 1) : name;
        }

        public static int GetNewOrderLinePriority()
        {
            return GenerateNumbers(1, x => x.LastOrderLineQueuePriority, (x, value) => x.LastOrderLineQueuePriority = value).Dequeue();
        }

        public static Queue<int> GetNewPrinterQueueDocumentPriorities(int count)
        {
            return GenerateNumbers(count, x => x.LastPrinterQueueDocumentPriority, (x, value) => x.LastPrinterQueueDocumentPriority = value);
        }

        /// <summary>
        /// The folder output profile named "Generic" that products without a lab of their own use;
        /// created if there is none.
        /// </summary>
        public static OutputProfiles.Folder.FolderOutputProfile GetOrCreateGenericOutputProfile(Session session)
        {
            var profile = new XPCollection<OutputProfiles.Folder.FolderOutputProfile>(session).FirstOrDefault(x => x.Name == "Generic");
            if (profile == null)
            {
                profile = new OutputProfiles.Folder.FolderOutputProfile(session) { Name = "Generic" };
            }
            return profile;
        }

        public static ICollection<Order> GetOrders(Session session)
        {
            return new XPCollection<Order>(session).ToList();
        }

        /// <summary>
        /// The orders whose lines have printer queue pages printed (printed) or still to print.
        /// </summary>
        public static ICollection<Order> GetOrdersByPrinterQueueDocumentsPrintedStatus(Session session, bool printed)
        {
            return new XPCollection<PrinterQueueDocumentPage>(session).Where(x => x.Printed == printed && x.OrderLine != null && x.OrderLine.Order != null)
                .Select(x => x.OrderLine.Order).Distinct().ToList();
        }

        /// <summary>
        /// The orders in the status made before the interval.
        /// </summary>
        public static ICollection<Order> GetOrdersOlderThan(Session session, OrderStatus status, TimeSpan interval)
        {
            DateTime limit = DateTime.Now - interval;
            return new XPCollection<Order>(session, new GroupOperator(new BinaryOperator("Status", status), new BinaryOperator("Date", limit, BinaryOperatorType.Less))).ToList();
        }

        /// <summary>
        /// The statistics rows, with the columns the statistics sheets show and the date they are
        /// filtered by (RecordDate).
        /// </summary>
        public static string GetStatsQuery()
        {
            return "SELECT 1 AS ID, '' AS Date, '' AS Time, Year, Month, Day, Hour, DayOfWeek, Product, PaperType, OutputProfile, OutputProfileChannel, MediaInput, "
                + "Quantity, Price, OperatorCode, OperatorName, RegisteredOn AS RecordDate FROM [Stats]";
        }

        public static ICollection<OutputProfile> GetOutputProfiles(this Session session)
        {
            return new XPCollection<OutputProfile>(session).ToList();
        }

        /// <summary>
        /// The output profiles that transfer their orders (SupportsOrderTransfer).
        /// </summary>
        public static ICollection<OutputProfile> GetOutputProfilesEnabledForOrderTransferring(Session session)
        {
            return GetOutputProfiles(session).Where(x => x.SupportsOrderTransfer).ToList();
        }

        /// <summary>
        /// One new tag per name, added to the category in the session (committed by the caller).
        /// </summary>
        public static ICollection<EventTag> CreateNewTags(Session session, PresentationCategory category, IEnumerable<string> names)
        {
            var tags = new List<EventTag>();
            foreach (var name in names)
            {
                var tag = new EventTag(session) { Name = name };
                category.AddChild(tag);
                tags.Add(tag);
            }
            return tags;
        }

        public static ICollection<EventPhoto> GetPhotosByUpdateKey(Session session, string updateKey)
        {
            return new XPCollection<EventPhoto>(session, new BinaryOperator("UpdateKey", updateKey)).ToList();
        }

        /// <summary>
        /// The visible photos whose prepared copy is missing.
        /// </summary>
        public static IList<EventPhoto> GetPhotosToPrepare(Session session)
        {
            return new XPCollection<EventPhoto>(session).Where(x => x.Visible && !x.PreparedFile.Exists).ToList();
        }

        public static Product GetProductBySysCode(Session session, string sysCode)
        {
            return session.FindObject<Product>(new BinaryOperator("SysCode", sysCode));
        }

        /// <summary>
        /// The shipping cost of a quantity of the product by the shipping method (0 without one).
        /// </summary>
        public static decimal GetShippingCostByProduct(ShippingMethod shippingMethod, Product product, int quantity)
        {
            if (shippingMethod == null)
            {
                return 0;
            }
            ShippingMethodPrice price = shippingMethod.GetPrice(product, quantity);
            return price == null ? 0 : price.FixFee + price.Price * quantity;
        }

        /// <summary>
        /// The slideshow with the code, else the default one.
        /// </summary>
        public static EventPhotoSearchSchema GetSlideshowByCodeOrDefault(Session session, string code)
        {
            EventPhotoSearchSchema result = null;
            if (code.HasContent())
            {
                result = session.FindObject<EventPhotoSearchSchema>(new BinaryOperator("Code", code));
            }
            return result ?? Settings.GetSettings(session).DefaultSlideshowPhotoSearchSchema;
        }

        public static ICollection<Order> GetSolnovexOrders(Session session)
        {
            return new XPCollection<Order>(session, new BinaryOperator("FromSolnovex", true)).ToList();
        }

        /// <summary>
        /// The transfer orders transferred or trashed before the interval.
        /// </summary>
        public static ICollection<TransferOrder> GetTransferOrdersToPurge(Session session, TimeSpan interval)
        {
            DateTime limit = DateTime.Now - interval;
            return new XPCollection<TransferOrder>(session).Where(x =>
                (x.Status == TransferOrderStatus.Transferred && x.TransferredDate < limit) ||
                (x.Status == TransferOrderStatus.Trashed && x.TrashedDate < limit)).ToList();
        }

        public static ICollection<EventPhotoSearchSchema> GetValidSlideshows(Session session)
        {
            return new XPCollection<EventPhotoSearchSchema>(session, new BinaryOperator("IsActive", true)).ToList();
        }

        public static ICollection<WatchFolder> GetWatchFolders(Session session)
        {
            return new XPCollection<WatchFolder>(session).ToList();
        }

        /// <summary>
        /// Removes from the database the objects that were deleted (XPO keeps them marked until purged).
        /// </summary>
        public static void Purge()
        {
            using (var session = new Session())
            {
                session.PurgeDeletedObjects();
            }
        }

        /// <summary>
        /// Clears the product library of every product, so that an import of a library marks only the
        /// products it brings.
        /// </summary>
        public static void ResetProductProductLibraries()
        {
            using (var unitOfWork = new UnitOfWork())
            {
                foreach (var product in GetAllProducts(unitOfWork))
                {
                    product.ProductLibrary = null;
                }
                unitOfWork.CommitChanges();
            }
        }

        /// <summary>
        /// The name with its sizes in inches turned into centimetres, for example "Print 4x6"
        /// gives "Print 10x15".
        /// </summary>
        public static string RenameToCentimeters(string name)
        {
            return ReplaceSizes(name, 1, 0);
        }

        /// <summary>
        /// The event photos that fit the condition, the newest first, at most maxCount (0: all).
        /// </summary>
        public static IEnumerable<EventPhoto> SearchEventPhotos(Session session, SearchPhotoCondition condition, int maxCount)
        {
            IEnumerable<EventPhoto> photos = new XPCollection<EventPhoto>(session);
            if (condition.Event != null)
            {
                photos = photos.Where(x => x.Event == condition.Event);
            }
            if (condition.Groups.Count > 0)
            {
                photos = photos.Where(x => condition.Groups.Contains(x.Group));
            }
            if (condition.PhotoAcquisitions.Count > 0)
            {
                photos = photos.Where(x => condition.PhotoAcquisitions.Contains(x.PhotoAcquisition));
            }
            if (condition.Partecipations.Count > 0)
            {
                photos = photos.Where(x => condition.Partecipations.Contains(x.Partecipation));
            }
            if (condition.Products.Count > 0)
            {
                photos = photos.Where(x => condition.Products.Contains(x.Product));
            }
            if (condition.Frames.Count > 0)
            {
                photos = photos.Where(x => condition.Frames.Contains(x.ProductFrame));
            }
            if (condition.Tags.Count > 0)
            {
                photos = photos.Where(x => x.Tags.Any(y => condition.Tags.Contains(y)));
            }
            if (condition.NumberRanges.Count > 0)
            {
                photos = photos.Where(x => condition.NumberRanges.Any(y => x.Number >= y.Minimum && x.Number <= y.Maximum));
            }
            if (condition.TakenFrom.HasValue)
            {
                photos = photos.Where(x => x.DateTaken >= condition.TakenFrom.Value);
            }
            if (condition.TakenTo.HasValue)
            {
                photos = photos.Where(x => x.DateTaken <= condition.TakenTo.Value);
            }
            if (condition.Visible.HasValue)
            {
                photos = photos.Where(x => x.Visible == condition.Visible.Value);
            }
            if (condition.Corrected.HasValue)
            {
                photos = photos.Where(x => x.Corrected == condition.Corrected.Value);
            }
            if (condition.Examined.HasValue)
            {
                photos = photos.Where(x => x.Examined == condition.Examined.Value);
            }
            if (condition.IsModifiedPhotoHorizontal.HasValue)
            {
                photos = photos.Where(x => x.IsHorizontal == condition.IsModifiedPhotoHorizontal.Value);
            }
            if (condition.IsOriginalPhotoHorizontal.HasValue)
            {
                photos = photos.Where(x => (x.PixelWidth >= x.PixelHeight) == condition.IsOriginalPhotoHorizontal.Value);
            }
            photos = photos.OrderByDescending(x => x.DateTaken).ThenByDescending(x => x.Number);
            if (condition.MoreRecentPhotosCount > 0)
            {
                photos = photos.Take(condition.MoreRecentPhotosCount);
            }
            if (condition.MoreRecentPhotosInterval > TimeSpan.Zero)
            {
                DateTime limit = DateTime.Now - condition.MoreRecentPhotosInterval;
                photos = photos.Where(x => x.DateTaken >= limit);
            }
            return maxCount > 0 ? photos.Take(maxCount) : photos;
        }

        /// <summary>
        /// Reads the settings through a new session, so that a database that cannot be reached
        /// throws here.
        /// </summary>
        public static void TestConnection()
        {
            using (var session = new Session())
            {
                Settings.GetSettings(session);
            }
        }

        /// <summary>
        /// Draws count numbers from a settings counter in a unit of work of its own, so that two
        /// kiosks or threads never get the same one.
        /// </summary>
        private static Queue<int> GenerateNumbers(int count, Func<Settings, int> read, Action<Settings, int> write)
        {
            lock (numbersLock)
            {
                using (var unitOfWork = new UnitOfWork())
                {
                    Settings settings = Settings.GetSettings(unitOfWork);
                    int last = read(settings);
                    var result = new Queue<int>();
                    for (int i = 0; i < count; i++)
                    {
                        result.Enqueue(++last);
                    }
                    write(settings, last);
                    unitOfWork.CommitChanges();
                    return result;
                }
            }
        }

        /// <summary>
        /// Replaces every size "AxB" of column from of the size table with its name in column to.
        /// </summary>
        private static string ReplaceSizes(string name, int from, int to)
        {
            if (String.IsNullOrEmpty(name))
            {
                return name;
            }
            return Regex.Replace(name, @"\d+(\.\d+)?\s*[xX]\s*\d+(\.\d+)?", match =>
            {
                string size = Regex.Replace(match.Value, @"\s", String.Empty).ToLowerInvariant();
                string[] parts = size.Split('x');
                for (int i = 0; i < sizeNames.GetLength(0); i++)
                {
                    string[] known = sizeNames[i, from].Split('x');
                    if ((known[0] == parts[0] && known[1] == parts[1]) || (known[0] == parts[1] && known[1] == parts[0]))
                    {
                        string[] result = sizeNames[i, to].Split('x');
                        return known[0] == parts[0] ? result[0] + "x" + result[1] : result[1] + "x" + result[0];
                    }
                }
                return match.Value;
            });
        }
    }
}
