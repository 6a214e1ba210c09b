using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A customer's order: its lines, the envelopes they are processed in, the end user's details
    /// and the totals. Its files live in a folder of the repository's Orders directory.
    /// </summary>
    public class Order : DomainObject, IProtectable
    {
        private readonly Lazy<DirectoryInfoEx> lazyDirectory;

        public Order(Session session)
            : base(session)
        {
            lazyDirectory = new Lazy<DirectoryInfoEx>(() => DiLandRepository.Current.GetLocalOrExternalDirectory(
                DiLandRepository.Current.OrdersDirectory, x => x.OrdersDirectory, this.DirectoryName, true));
        }

        #region Properties

        public string AddressElement
        {
            get { return GetPropertyValue<string>("AddressElement"); }
            set { SetPropertyValue("AddressElement", value); }
        }

        public bool ANTS
        {
            get { return GetPropertyValue<bool>("ANTS"); }
            set { SetPropertyValue("ANTS", value); }
        }

        [Association]
        public Customer Customer
        {
            get { return GetPropertyValue<Customer>("Customer"); }
            set { SetPropertyValue("Customer", value); }
        }

        public string DailyNumber
        {
            get { return GetPropertyValue<string>("DailyNumber"); }
            set { SetPropertyValue("DailyNumber", value); }
        }

        [Indexed]
        public DateTime Date
        {
            get { return GetPropertyValue<DateTime>("Date"); }
            set { SetPropertyValue("Date", value); }
        }

        public DirectoryInfoEx Directory { get { return lazyDirectory.Value; } }

        public string DirectoryName
        {
            get { return GetPropertyValue<string>("DirectoryName"); }
            set { SetPropertyValue("DirectoryName", value); }
        }

        /// <summary>
        /// The number as the end user knows it: the number the order came with, else its own.
        /// </summary>
        public string DisplayedNumber
        {
            get { return RawNumber.HasContent() ? RawNumber : Convert.ToString(Number, CultureInfo.InvariantCulture); }
        }

        public string EndUserAddressLine1
        {
            get { return GetPropertyValue<string>("EndUserAddressLine1"); }
            set { SetPropertyValue("EndUserAddressLine1", value); }
        }

        public string EndUserAddressLine2
        {
            get { return GetPropertyValue<string>("EndUserAddressLine2"); }
            set { SetPropertyValue("EndUserAddressLine2", value); }
        }

        public string EndUserCard
        {
            get { return GetPropertyValue<string>("EndUserCard"); }
            set { SetPropertyValue("EndUserCard", value); }
        }

        public string EndUserCity
        {
            get { return GetPropertyValue<string>("EndUserCity"); }
            set { SetPropertyValue("EndUserCity", value); }
        }

        public string EndUserCountryCode
        {
            get { return GetPropertyValue<string>("EndUserCountryCode"); }
            set { SetPropertyValue("EndUserCountryCode", value); }
        }

        public string EndUserCounty
        {
            get { return GetPropertyValue<string>("EndUserCounty"); }
            set { SetPropertyValue("EndUserCounty", value); }
        }

        public string EndUserEmail
        {
            get { return GetPropertyValue<string>("EndUserEmail"); }
            set { SetPropertyValue("EndUserEmail", value); }
        }

        public string EndUserName
        {
            get { return GetPropertyValue<string>("EndUserName"); }
            set { SetPropertyValue("EndUserName", value); }
        }

        public string EndUserPhone
        {
            get { return GetPropertyValue<string>("EndUserPhone"); }
            set { SetPropertyValue("EndUserPhone", value); }
        }

        public string EndUserPostCode
        {
            get { return GetPropertyValue<string>("EndUserPostCode"); }
            set { SetPropertyValue("EndUserPostCode", value); }
        }

        public string EndUserRoomNumber
        {
            get { return GetPropertyValue<string>("EndUserRoomNumber"); }
            set { SetPropertyValue("EndUserRoomNumber", value); }
        }

        [Association, Aggregated]
        public XPCollection<OrderEnvelope> Envelopes
        {
            get { return GetCollection<OrderEnvelope>("Envelopes"); }
        }

        public string ExternalOrderNumber
        {
            get { return GetPropertyValue<string>("ExternalOrderNumber"); }
            set { SetPropertyValue("ExternalOrderNumber", value); }
        }

        public bool FromSolnovex
        {
            get { return GetPropertyValue<bool>("FromSolnovex"); }
            set { SetPropertyValue("FromSolnovex", value); }
        }

        public DirectoryInfoEx FullImagesDirectory
        {
            get { return Directory.GetChildDirectory("F"); }
        }

        [Association]
        public HomeShippingMethod HomeShippingMethod
        {
            get { return GetPropertyValue<HomeShippingMethod>("HomeShippingMethod"); }
            set { SetPropertyValue("HomeShippingMethod", value); }
        }

        public HomePaymentMethod HomePaymentMethod
        {
            get { return GetPropertyValue<HomePaymentMethod>("HomePaymentMethod"); }
            set { SetPropertyValue("HomePaymentMethod", value); }
        }

        public bool IncludeIndexPrints
        {
            get { return GetPropertyValue<bool>("IncludeIndexPrints"); }
            set { SetPropertyValue("IncludeIndexPrints", value); }
        }

        /// <summary>
        /// With it, index prints are added to the lines as the settings decide, without the end
        /// user having chosen them.
        /// </summary>
        public bool IncludeIndexPrintsDefaultMode
        {
            get { return GetPropertyValue<bool>("IncludeIndexPrintsDefaultMode"); }
            set { SetPropertyValue("IncludeIndexPrintsDefaultMode", value); }
        }

        public bool IsDemo
        {
            get { return GetPropertyValue<bool>("IsDemo"); }
            set { SetPropertyValue("IsDemo", value); }
        }

        public bool IsFromSelvaLor
        {
            get { return OrderSource == OrderSource.SelvaLor; }
        }

        public bool IsRightToLeftCulture
        {
            get { return GetPropertyValue<bool>("IsRightToLeftCulture"); }
            set { SetPropertyValue("IsRightToLeftCulture", value); }
        }

        [Association, Aggregated]
        public XPCollection<OrderLine> Lines
        {
            get { return GetCollection<OrderLine>("Lines"); }
        }

        public string MediaInput
        {
            get { return GetPropertyValue<string>("MediaInput"); }
            set { SetPropertyValue("MediaInput", value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string Notes
        {
            get { return GetPropertyValue<string>("Notes"); }
            set { SetPropertyValue("Notes", value); }
        }

        [Indexed]
        public int Number
        {
            get { return GetPropertyValue<int>("Number"); }
            set { SetPropertyValue("Number", value); }
        }

        /// <summary>
        /// The order number, followed by the envelope numbers when the order has envelopes.
        /// </summary>
        public string NumberOrEnvelope
        {
            get
            {
                var envelopes = Envelopes.OrderBy(x => x.Position).Select(x => x.Number).Where(x => x.HasContent()).ToList();
                return envelopes.Count == 0 ? DisplayedNumber : DisplayedNumber + " (" + String.Join(", ", envelopes) + ")";
            }
        }

        public bool OnlinePassport
        {
            get { return GetPropertyValue<bool>("OnlinePassport"); }
            set { SetPropertyValue("OnlinePassport", value); }
        }

        [NonPersistent]
        public TimeSpan OperationDuration
        {
            get { return TimeSpan.FromSeconds(OperationDurationInSeconds); }
            set { OperationDurationInSeconds = value.TotalSeconds; }
        }

        [Persistent("OperationDurationInSeconds")]
        private double OperationDurationInSeconds
        {
            get { return GetPropertyValue<double>("OperationDurationInSeconds"); }
            set { SetPropertyValue("OperationDurationInSeconds", value); }
        }

        public string OperatorCode
        {
            get { return GetPropertyValue<string>("OperatorCode"); }
            set { SetPropertyValue("OperatorCode", value); }
        }

        public string OperatorName
        {
            get { return GetPropertyValue<string>("OperatorName"); }
            set { SetPropertyValue("OperatorName", value); }
        }

        [Association, Aggregated]
        public XPCollection<OrderProductPrice> OrderProductPrices
        {
            get { return GetCollection<OrderProductPrice>("OrderProductPrices"); }
        }

        public string OrderSeparatorDescription
        {
            get { return GetPropertyValue<string>("OrderSeparatorDescription"); }
            set { SetPropertyValue("OrderSeparatorDescription", value); }
        }

        public OrderSource OrderSource
        {
            get { return GetPropertyValue<OrderSource>("OrderSource"); }
            set { SetPropertyValue("OrderSource", value); }
        }

        /// <summary>
        /// Set when the composition of a page ran out of memory, so that the next attempts work
        /// with less memory.
        /// </summary>
        public bool OutOfMemoryException
        {
            get { return GetPropertyValue<bool>("OutOfMemoryException"); }
            set { SetPropertyValue("OutOfMemoryException", value); }
        }

        public PhotoSource PhotoSource
        {
            get { return GetPropertyValue<PhotoSource>("PhotoSource"); }
            set { SetPropertyValue("PhotoSource", value); }
        }

        public decimal Price
        {
            get { return GetPropertyValue<decimal>("Price"); }
            set { SetPropertyValue("Price", value); }
        }

        [Association]
        public PriceList PriceList
        {
            get { return GetPropertyValue<PriceList>("PriceList"); }
            set { SetPropertyValue("PriceList", value); }
        }

        public decimal PriceWithoutVat
        {
            get { return Price - VatAmount; }
        }

        public bool PriorityOrder
        {
            get { return GetPropertyValue<bool>("PriorityOrder"); }
            set { SetPropertyValue("PriorityOrder", value); }
        }

        /// <summary>
        /// The end user's name as it can stand in a file or folder name.
        /// </summary>
        public string PurgedEndUserName
        {
            get { return PathUtils.GetStrongPurgedFileName(EndUserName.OrDefault("")); }
        }

        /// <summary>
        /// The number the order came with when it is not a plain number.
        /// </summary>
        public string RawNumber
        {
            get { return GetPropertyValue<string>("RawNumber"); }
            set { SetPropertyValue("RawNumber", value); }
        }

        public bool SendPassportPhotosViaEmail
        {
            get { return GetPropertyValue<bool>("SendPassportPhotosViaEmail"); }
            set { SetPropertyValue("SendPassportPhotosViaEmail", value); }
        }

        [Association]
        public ShippingMethod ShippingMethod
        {
            get { return GetPropertyValue<ShippingMethod>("ShippingMethod"); }
            set { SetPropertyValue("ShippingMethod", value); }
        }

        public string ShopCode
        {
            get { return GetPropertyValue<string>("ShopCode"); }
            set { SetPropertyValue("ShopCode", value); }
        }

        [Indexed]
        public OrderStatus Status
        {
            get { return GetPropertyValue<OrderStatus>("Status"); }
            set { SetPropertyValue("Status", value); }
        }

        public decimal VatAmount
        {
            get { return GetPropertyValue<decimal>("VatAmount"); }
            set { SetPropertyValue("VatAmount", value); }
        }

        #endregion

        #region Methods

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            this.Status = OrderStatus.Created;
            this.Date = DateTime.Now;
            this.DirectoryName = PathUtils.CreateDirectoryName();
        }

        public string GetMessageOnReceipt()
        {
            // The message of the first envelope whose output profile has one.
            return Envelopes.OrderBy(x => x.Position).Where(x => x.OutputProfile != null)
                .Select(x => x.OutputProfile.MessageOnReceipt).FirstOrDefault(x => x.HasContent());
        }

        /// <summary>
        /// The service fee of the order: the largest one among its receipt lines.
        /// </summary>
        public decimal GetServiceFee()
        {
            decimal result = 0;
            foreach (var line in Lines.Where(x => x.IsReceiptLine && x.Product != null))
            {
                result = Math.Max(result, line.GetSingleOrderLineSummary("en").ServiceFee);
            }
            return result;
        }

        /// <summary>
        /// Puts every line that is not yet in an envelope into one, then brings the totals up to
        /// date and marks the order completed.
        /// </summary>
        public void Process()
        {
            foreach (var line in Lines.OrderBy(x => x.Position).ToList())
            {
                if (line.OrderEnvelope == null && line.OutputProfileChannel != null)
                {
                    Process(line);
                }
            }
            this.Status = OrderStatus.Completed;
            UpdatePrice();
        }

        /// <summary>
        /// Puts the line into an envelope of this order: an existing one of the same output profile
        /// whose lines may share it with this one, else a new one numbered by the profile.
        /// </summary>
        public void Process(OrderLine line)
        {
            OutputProfile outputProfile = line.OutputProfileChannel.OutputProfile;
            OrderEnvelope envelope = Envelopes.FirstOrDefault(x => x.OutputProfile == outputProfile && x.Status == OrderEnvelopeStatus.Created
                && x.OrderLinesInThisEnvelope.All(y => outputProfile.CanExistInTheSameOrderEnvelope(y, line)));
            if (envelope == null)
            {
                envelope = new OrderEnvelope(Session)
                {
                    OutputProfile = outputProfile,
                    Position = Envelopes.Count + 1,
                    Number = outputProfile.GetEnvelopeNumber(DomainHelper.GenerateEnvelopeNumbers(1).Dequeue())
                };
                Envelopes.Add(envelope);
            }
            line.OrderEnvelope = envelope;
            envelope.OrderLinesInThisEnvelope.Add(line);
            envelope.UpdatePrice();
        }

        public void Protect()
        {
            Directory.FullName.ProtectOrUnprotect(true);
        }

        /// <summary>
        /// Orders still being created are left untouched, trashed ones are unprotected, the others
        /// are protected.
        /// </summary>
        public void ProtectOrUnprotectByStatus()
        {
            if (Status == OrderStatus.Created || Status == OrderStatus.Draft)
            {
                return;
            }
            if (Status == OrderStatus.Trashed)
            {
                Unprotect();
                return;
            }
            Protect();
        }

        /// <summary>
        /// Refreshes the printing state of the lines, reading them again first when asked.
        /// </summary>
        public void RefreshDryLabStatus(bool reload)
        {
            foreach (var line in Lines)
            {
                line.RefreshDryLabStatus(reload);
            }
        }

        /// <summary>
        /// The reduced copy of a full image, made for previews.
        /// </summary>
        public FileInfoEx TEMP_GetReducedFile(string fileName)
        {
            return Directory.GetChildDirectory("R").GetChildFile(fileName);
        }

        /// <summary>
        /// The order's receipt: its numbers, end user, totals and, per envelope, its lines.
        /// </summary>
        public string ToReceiptElement(string language)
        {
            var vatRates = new Dictionary<decimal, decimal>();
            foreach (var envelope in Envelopes)
            {
                foreach (var vat in envelope.GetVatRateLines())
                {
                    vatRates[vat.Key] = (vatRates.ContainsKey(vat.Key) ? vatRates[vat.Key] : 0) + vat.Value;
                }
            }
            var result = new XElement("Order",
                new XAttribute("DailyNumber", DailyNumber.OrDefault("")),
                new XAttribute("Number", DisplayedNumber),
                new XAttribute("Date", Date),
                new XAttribute("EndUserName", EndUserName.OrDefault("")),
                new XAttribute("EndUserPhone", EndUserPhone.OrDefault("")),
                new XAttribute("EndUserEmail", EndUserEmail.OrDefault("")),
                new XAttribute("EndUserCard", EndUserCard.OrDefault("")),
                new XAttribute("EndUserRoomNumber", EndUserRoomNumber.OrDefault("")),
                new XAttribute("VatAmount", VatAmount),
                new XAttribute("PriceWithoutVat", PriceWithoutVat),
                new XAttribute("Price", Price),
                new XAttribute("Notes", Notes.OrDefault("")),
                new XAttribute("HomeShippingMethod", HomeShippingMethod != null ? HomeShippingMethod.Code.OrDefault(HomeShippingMethod.Name) : string.Empty),
                new XAttribute("HomePaymentMethod", HomePaymentMethod != HomePaymentMethod.None ? HomePaymentMethod.ToString() : string.Empty),
                new XAttribute("Address", AddressElement.OrDefault("")),
                new XAttribute("ShopCode", ShopCode.OrDefault("")),
                new XElement("VatRates", vatRates.Select(x => new XElement("VatRate", new XAttribute("VatRate", x.Key), new XAttribute("VatAmount", x.Value)))),
                new XElement("Envelopes", Envelopes.OrderBy(x => x.Position).Select(x => x.ToReceiptElement(language))));
            return result.ToString();
        }

        public void Unprotect()
        {
            Directory.FullName.ProtectOrUnprotect(false);
        }

        /// <summary>
        /// Brings the envelopes' totals up to date and sums them with the lines that are in no
        /// envelope.
        /// </summary>
        public void UpdatePrice()
        {
            decimal price = 0, vatAmount = 0;
            foreach (var envelope in Envelopes)
            {
                envelope.UpdatePrice();
                price += envelope.Price;
                vatAmount += envelope.VatAmount;
            }
            foreach (var line in Lines.Where(x => x.OrderEnvelope == null))
            {
                line.UpdatePrice();
                price += line.Price;
                vatAmount += line.VatAmount;
            }
            Price = price;
            VatAmount = vatAmount;
        }

        #endregion
    }
}
