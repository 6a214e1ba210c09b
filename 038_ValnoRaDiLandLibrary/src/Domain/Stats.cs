using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// One sold order line as the statistics count it: what was sold, where it was printed, when,
    /// by whom, for how much.
    /// </summary>
    public class Stats : StatsBase
    {
        public Stats(Session session)
            : base(session)
        { }

        [Indexed]
        public string Product
        {
            get { return GetPropertyValue<string>("Product"); }
            set { SetPropertyValue("Product", value); }
        }

        [Indexed]
        public PaperType PaperType
        {
            get { return GetPropertyValue<PaperType>("PaperType"); }
            set { SetPropertyValue("PaperType", value); }
        }

        [Indexed]
        public string OutputProfile
        {
            get { return GetPropertyValue<string>("OutputProfile"); }
            set { SetPropertyValue("OutputProfile", value); }
        }

        [Indexed]
        public string OutputProfileChannel
        {
            get { return GetPropertyValue<string>("OutputProfileChannel"); }
            set { SetPropertyValue("OutputProfileChannel", value); }
        }

        public string MediaInput
        {
            get { return GetPropertyValue<string>("MediaInput"); }
            set { SetPropertyValue("MediaInput", value); }
        }

        public string PrinterModel
        {
            get { return GetPropertyValue<string>("PrinterModel"); }
            set { SetPropertyValue("PrinterModel", value); }
        }

        public string PrinterMediaSize
        {
            get { return GetPropertyValue<string>("PrinterMediaSize"); }
            set { SetPropertyValue("PrinterMediaSize", value); }
        }

        public string PrinterMediaClass
        {
            get { return GetPropertyValue<string>("PrinterMediaClass"); }
            set { SetPropertyValue("PrinterMediaClass", value); }
        }

        [Indexed]
        public int Year
        {
            get { return GetPropertyValue<int>("Year"); }
            set { SetPropertyValue("Year", value); }
        }

        [Indexed]
        public int Month
        {
            get { return GetPropertyValue<int>("Month"); }
            set { SetPropertyValue("Month", value); }
        }

        [Indexed]
        public int Day
        {
            get { return GetPropertyValue<int>("Day"); }
            set { SetPropertyValue("Day", value); }
        }

        [Indexed]
        public int Hour
        {
            get { return GetPropertyValue<int>("Hour"); }
            set { SetPropertyValue("Hour", value); }
        }

        [Indexed]
        public DayOfWeek DayOfWeek
        {
            get { return GetPropertyValue<DayOfWeek>("DayOfWeek"); }
            set { SetPropertyValue("DayOfWeek", value); }
        }

        [Indexed]
        public string OperatorCode
        {
            get { return GetPropertyValue<string>("OperatorCode"); }
            set { SetPropertyValue("OperatorCode", value); }
        }

        [Indexed]
        public string OperatorName
        {
            get { return GetPropertyValue<string>("OperatorName"); }
            set { SetPropertyValue("OperatorName", value); }
        }

        public int Quantity
        {
            get { return GetPropertyValue<int>("Quantity"); }
            set { SetPropertyValue("Quantity", value); }
        }

        public decimal Price
        {
            get { return GetPropertyValue<decimal>("Price"); }
            set { SetPropertyValue("Price", value); }
        }

        public decimal PaidCash
        {
            get { return GetPropertyValue<decimal>("PaidCash"); }
            set { SetPropertyValue("PaidCash", value); }
        }

        public decimal CashbackAmount
        {
            get { return GetPropertyValue<decimal>("CashbackAmount"); }
            set { SetPropertyValue("CashbackAmount", value); }
        }

        public string EndUserPhone
        {
            get { return GetPropertyValue<string>("EndUserPhone"); }
            set { SetPropertyValue("EndUserPhone", value); }
        }

        public string EndUserEmail
        {
            get { return GetPropertyValue<string>("EndUserEmail"); }
            set { SetPropertyValue("EndUserEmail", value); }
        }

        public bool AgreeToReceiveEmailMarketing
        {
            get { return GetPropertyValue<bool>("AgreeToReceiveEmailMarketing"); }
            set { SetPropertyValue("AgreeToReceiveEmailMarketing", value); }
        }

        /// <summary>
        /// Deletes every record.
        /// </summary>
        public static void Reset()
        {
            using (var uow = new UnitOfWork())
            {
                foreach (var stats in new XPCollection<Stats>(uow).ToList())
                {
                    stats.Delete();
                }
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// The record for the kiosk's web API: a Stats element with each value as an attribute.
        /// </summary>
        public XElement ToApiNode()
        {
            var node = new XElement("Stats", new XAttribute("Oid", Oid), new XAttribute("RegisteredOn", RegisteredOn));
            foreach (var property in typeof(Stats).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                var value = property.GetValue(this, null);
                if (value != null)
                {
                    node.SetAttributeValue(property.Name, value);
                }
            }
            return node;
        }
    }
}
