/*
 * Records print and export statistics as flat rows, one per photo, tag and either order line or
 * export profile. Each row copies event, photographer, tag, product, paper, output profile and
 * operator names, and splits the order date into hour, day, month, year and weekday. RegisterOrder
 * writes these rows for an order and at the same time adds to the running PrintedQuantity and
 * ExportedQuantity on each EventPhoto. RecalcPrintedQuantity rebuilds those EventPhoto totals from
 * the rows alone. EventDailyRegistration sums Quantity and ExportedQuantity from this table by
 * EventOid, Year, Month and Day.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
    public class EventPhotoStats : DomainObject
    {
        public EventPhotoStats(Session session)
            : base(session)
        { }

        /// <summary>
        /// Dimension columns are indexed for filtering and grouping; the two measures, Quantity and
        /// ExportedQuantity, are not.
        /// </summary>
        [Indexed]
        public Int32 Day
        {
            get { return GetPropertyValue<Int32>("Day"); }
            set { SetPropertyValue<Int32>("Day", value); }
        }

        [Indexed]
        public DayOfWeek DayOfWeek
        {
            get { return GetPropertyValue<DayOfWeek>("DayOfWeek"); }
            set { SetPropertyValue<DayOfWeek>("DayOfWeek", value); }
        }

        [Indexed]
        public String EventName
        {
            get { return GetPropertyValue<String>("EventName"); }
            set { SetPropertyValue<String>("EventName", value); }
        }

        [Indexed]
        public Int32 EventOid
        {
            get { return GetPropertyValue<Int32>("EventOid"); }
            set { SetPropertyValue<Int32>("EventOid", value); }
        }

        [Indexed]
        public String EventPhotographerName
        {
            get { return GetPropertyValue<String>("EventPhotographerName"); }
            set { SetPropertyValue<String>("EventPhotographerName", value); }
        }

        [Indexed]
        public Int32 EventPhotographerOid
        {
            get { return GetPropertyValue<Int32>("EventPhotographerOid"); }
            set { SetPropertyValue<Int32>("EventPhotographerOid", value); }
        }

        [Indexed]
        public Int32 EventPhotoOid
        {
            get { return GetPropertyValue<Int32>("EventPhotoOid"); }
            set { SetPropertyValue<Int32>("EventPhotoOid", value); }
        }

        [Indexed]
        public String EventTagName
        {
            get { return GetPropertyValue<String>("EventTagName"); }
            set { SetPropertyValue<String>("EventTagName", value); }
        }

        [Indexed]
        public Int32 EventTagOid
        {
            get { return GetPropertyValue<Int32>("EventTagOid"); }
            set { SetPropertyValue<Int32>("EventTagOid", value); }
        }

        [Indexed]
        public Int32 Hour
        {
            get { return GetPropertyValue<Int32>("Hour"); }
            set { SetPropertyValue<Int32>("Hour", value); }
        }

        [Indexed]
        public Int32 Month
        {
            get { return GetPropertyValue<Int32>("Month"); }
            set { SetPropertyValue<Int32>("Month", value); }
        }

        [Indexed]
        public String OperatorCode
        {
            get { return GetPropertyValue<String>("OperatorCode"); }
            set { SetPropertyValue<String>("OperatorCode", value); }
        }

        [Indexed]
        public String OperatorName
        {
            get { return GetPropertyValue<String>("OperatorName"); }
            set { SetPropertyValue<String>("OperatorName", value); }
        }

        [Indexed]
        public String OutputProfile
        {
            get { return GetPropertyValue<String>("OutputProfile"); }
            set { SetPropertyValue<String>("OutputProfile", value); }
        }

        [Indexed]
        public String OutputProfileChannel
        {
            get { return GetPropertyValue<String>("OutputProfileChannel"); }
            set { SetPropertyValue<String>("OutputProfileChannel", value); }
        }

        [Indexed]
        public PaperType PaperType
        {
            get { return GetPropertyValue<PaperType>("PaperType"); }
            set { SetPropertyValue<PaperType>("PaperType", value); }
        }

        [Indexed]
        public String Product
        {
            get { return GetPropertyValue<String>("Product"); }
            set { SetPropertyValue<String>("Product", value); }
        }

        /// <summary>
        /// Copies printed for this row; the export rows written by RegisterOrder set it to 0 and
        /// ExportedQuantity to 1.
        /// </summary>
        public Int32 Quantity
        {
            get { return GetPropertyValue<Int32>("Quantity"); }
            set { SetPropertyValue<Int32>("Quantity", value); }
        }

        public Int32 ExportedQuantity
        {
            get { return GetPropertyValue<Int32>("ExportedQuantity"); }
            set { SetPropertyValue<Int32>("ExportedQuantity", value); }
        }

        [Indexed]
        public Int32 Year
        {
            get { return GetPropertyValue<Int32>("Year"); }
            set { SetPropertyValue<Int32>("Year", value); }
        }

        /// <summary>
        /// Runs its SQL directly on the connection of the default XPO data layer, not through the
        /// session passed in, so the reset executes at once. The EventPhoto objects are changed in
        /// the given session and are saved only when the caller commits it.
        /// </summary>
        public static void RecalcPrintedQuantity(Session session)
        {
            IDbConnection dbConnection = XpoDefault.DataLayer.Connection;
            using (IDbCommand command = dbConnection.CreateCommand())
            {
                // Every photo starts from zero, so photos without any stats rows end with no
                // printed or exported quantity.
                command.CommandText = "UPDATE EventPhoto2 SET PrintedQuantity = 0, Printed = 0, ExportedQuantity = 0, Exported = 0";
                command.ExecuteNonQuery();
            }

            using (IDbCommand command = dbConnection.CreateCommand())
            {
                // Sums per photo and tag, then takes the maximum per photo. RegisterOrder writes
                // the same quantity once for each tag of a photo, so a plain sum would count
                // copies once per tag. For example, a photo printed 3 times with tags A and B has
                // rows A:3 and B:3; the subquery gives 3 and 3, and MAX returns 3 instead of 6.
                // The INNER JOIN leaves out photos without rows.
                command.CommandText = "SELECT p.Oid, MAX(s.Quantity), MAX(s.ExportedQuantity) "
                    + "FROM EventPhoto2 AS p INNER JOIN (SELECT EventPhotoOid, EventTagOid, SUM(Quantity) AS Quantity, SUM(ExportedQuantity) AS ExportedQuantity "
                    + "FROM EventPhotoStats GROUP BY EventPhotoOid, EventTagOid) AS s ON p.Oid = s.EventPhotoOid "
                    + "GROUP BY p.Oid";

                using (IDataReader r = command.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // Photo ids with no matching object are skipped.
                        EventPhoto foto = session.GetObjectByKey<EventPhoto>(r.GetInt32(0));
                        if (foto != null)
                        {
                            foto.PrintedQuantity = r.GetInt32(1);
                            // The flag is only raised here; a zero total keeps the 0 set by the
                            // reset.
                            if (foto.PrintedQuantity > 0)
                            {
                                foto.Printed = 1;
                            }

                            foto.ExportedQuantity = r.GetInt32(2);
                            if (foto.ExportedQuantity > 0)
                            {
                                foto.Exported = 1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes stats rows for every EventPhotoOrderLineImage of the order in a new UnitOfWork of
        /// its own, loading each photo into it by key. All rows and photo totals are committed
        /// together at the end; if anything throws first, the UnitOfWork is disposed uncommitted
        /// and nothing is saved. Example: an image of 2 copies with tags A and B and two profiles
        /// adds 2 printed and 2 exported to the photo, and writes 2 print rows plus 4 export rows.
        /// </summary>
        public static void RegisterOrder(Order order, ICollection<EventPhotoExportProfile> profiles)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                foreach (OrderLine line in order.Lines)
                {
                    foreach (EventPhotoOrderLineImage img in line.Images.OfType<EventPhotoOrderLineImage>())
                    {
                        EventPhoto foto = unitOfWork.GetObjectByKey<EventPhoto>(img.EventPhoto.Oid);
                        foto.PrintedQuantity += img.Quantity;
                        foto.Printed = 1;

                        // Exported rises by the number of profiles, one per profile, regardless of
                        // how many copies of the image were ordered; a null or empty list leaves
                        // it unchanged.
                        if (profiles != null && profiles.Count > 0)
                        {
                            foto.ExportedQuantity += profiles.Count;
                            foto.Exported = 1;
                        }

                        EventPhotographer photographer = null;
                        // Without a participation, the rows carry photographer id 0 and an empty
                        // name.
                        if(null != img.EventPhoto.PhotoAcquisition.Partecipation)
                        {
                            photographer = img.EventPhoto.PhotoAcquisition.Partecipation.Photographer;
                        }
                        List<EventTag> tags = img.EventPhoto.Tags.ToList();
                        // An untagged photo gets a single null entry so it still yields one row,
                        // with tag id 0 and an empty tag name.
                        if (tags.Count == 0)
                        {
                            tags.Add(null);
                        }

                        foreach (EventTag tag in tags)
                        {
                            // The constructor registers the object with the UnitOfWork, so it is
                            // saved on commit even though the variable is not used again.
                            EventPhotoStats stat = new EventPhotoStats(unitOfWork)
                            {
                                EventOid = img.EventPhoto.PhotoAcquisition.Event.Oid,
                                EventName = img.EventPhoto.PhotoAcquisition.Event.Name,
                                EventPhotoOid = img.EventPhoto.Oid,
                                EventPhotographerOid = photographer != null ? photographer.Oid : 0,
                                EventPhotographerName = photographer != null ? photographer.Name : String.Empty,
                                EventTagOid = tag != null ? tag.Oid : 0,
                                EventTagName = tag != null ? tag.Name : String.Empty,
                                Product = line.Product != null ? line.Product.Name : line.Description,
                                PaperType = line.PaperType,
                                Hour = order.Date.Hour,
                                Day = order.Date.Day,
                                Month = order.Date.Month,
                                Year = order.Date.Year,
                                DayOfWeek = order.Date.DayOfWeek,
                                Quantity = img.Quantity,
                                ExportedQuantity = 0,
                                OutputProfile = line.OutputProfileChannel != null ? line.OutputProfileChannel.OutputProfile.Name : String.Empty,
                                OutputProfileChannel = line.OutputProfileChannel != null ? line.OutputProfileChannel.Name : String.Empty,
                                OperatorCode = order.OperatorCode,
                                OperatorName = order.OperatorName
                            };

                            // For each tag, one extra row is written per export profile. It is
                            // marked by a product name starting with an asterisk and carries
                            // Quantity 0 and ExportedQuantity 1.
                            if (profiles != null)
                            {
                                foreach (EventPhotoExportProfile profile in profiles)
                                {
                                    EventPhotoStats expStat = new EventPhotoStats(unitOfWork)
                                    {
                                        EventOid = img.EventPhoto.PhotoAcquisition.Event.Oid,
                                        EventName = img.EventPhoto.PhotoAcquisition.Event.Name,
                                        EventPhotoOid = img.EventPhoto.Oid,
                                        EventPhotographerOid = photographer != null ? photographer.Oid : 0,
                                        EventPhotographerName = photographer != null ? photographer.Name : String.Empty,
                                        EventTagOid = tag != null ? tag.Oid : 0,
                                        EventTagName = tag != null ? tag.Name : String.Empty,
                                        Product = "*" + profile.Name,
                                        PaperType = PaperType.Undefined,
                                        Hour = order.Date.Hour,
                                        Day = order.Date.Day,
                                        Month = order.Date.Month,
                                        Year = order.Date.Year,
                                        DayOfWeek = order.Date.DayOfWeek,
                                        Quantity = 0,
                                        ExportedQuantity = 1,
                                        OutputProfile = String.Empty,
                                        OutputProfileChannel = String.Empty,
                                        OperatorCode = order.OperatorCode,
                                        OperatorName = order.OperatorName
                                    };
                                }
                            }
                        }
                    }
                }

                unitOfWork.CommitChanges();
            }
        }
    }
}
