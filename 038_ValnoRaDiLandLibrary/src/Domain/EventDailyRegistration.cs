/*
 * Keeps one persistent record per event and day with attendance, revenue, photo counts and a
 * derived Target. GetOrCreateDailyRegistrationByDate finds the current event's record for a date,
 * or adds a new one to that event. GetRegistrations lists every record ordered by Date. Each save
 * recomputes Target and the three photo counters: taken photos come from the event's acquisitions,
 * and printed and exported totals come from the EventPhotoStats rows that
 * EventPhotoStats.RegisterOrder writes for the same event and calendar day.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain
{
	public class EventDailyRegistration : DomainObject
	{
		public EventDailyRegistration(Session session)
			: base(session) { }

		#region Properties

        
        public int Attendance
        {
            get { return GetPropertyValue<int>("Attendance"); }
            set { SetPropertyValue<int>("Attendance", value); }
        }

        
        public DateTime Date
        {
            get { return GetPropertyValue<DateTime>("Date"); }
            set { SetPropertyValue<DateTime>("Date", value); }
        }


        [Association]
        public Event Event
        {
            get { return GetPropertyValue<Event>("Event"); }
            set { SetPropertyValue<Event>("Event", value); }
        }


        public int ExportedPhotos
        {
            get { return GetPropertyValue<int>("ExportedPhotos"); }
            set { SetPropertyValue<int>("ExportedPhotos", value); }
        }


        public int Gifts
        {
            get { return GetPropertyValue<int>("Gifts"); }
            set { SetPropertyValue<int>("Gifts", value); }
        }


        public int PrintedPhotos
        {
            get { return GetPropertyValue<int>("PrintedPhotos"); }
            set { SetPropertyValue<int>("PrintedPhotos", value); }
        }


        public decimal Revenue
        {
            get { return GetPropertyValue<decimal>("Revenue"); }
            set { SetPropertyValue<decimal>("Revenue", value); }
        }


        public int TakenPhotos
        {
            get { return GetPropertyValue<int>("TakenPhotos"); }
            set { SetPropertyValue<int>("TakenPhotos", value); }
        }


        public double Target
        {
            get { return GetPropertyValue<double>("Target"); }
            set { SetPropertyValue<double>("Target", value); }
        }

		#endregion

        /// <summary>
        /// DateTime equality compares ticks, so a dt carrying a time of day only matches a record
        /// stored with that same time. A new record is added to the event's DailyRegistrations in
        /// the given session but is not committed here; it is persisted when that session saves.
        /// </summary>
        public static EventDailyRegistration GetOrCreateDailyRegistrationByDate(Session session, DateTime dt)
        {
            EventDailyRegistration result = null;
            Event evento = DomainHelper.GetCurrentEvent(session);
            // cerca tra le dailyRegistration dell'evento

            XPCollection<EventDailyRegistration> registrations = evento.DailyRegistrations;
            foreach (var reg in registrations)
            {
                if (reg.Date == dt)
                {
                    result = reg;
                    break;
                }
            }

            if (result == null)
            {
                result = new EventDailyRegistration(session) { Date = dt };
                evento.DailyRegistrations.Add(result);
            }

            return result;
        }

        public static XPCollection<EventDailyRegistration> GetRegistrations(Session session)
        {
            // Null criteria applies no filter, so records of all events are returned, oldest date
            // first.
            return new XPCollection<EventDailyRegistration>(session, null, new SortProperty("Date", DevExpress.Xpo.DB.SortingDirection.Ascending));
        }

        protected override void OnSaving()
        {
            base.OnSaving();

            // Deleted records are saved without any recalculation.
            if (IsDeleted)
            {
                return;
            }

            // Target is revenue per attendee: 250 revenue over 50 attendance gives 5.0. Zero or
            // negative attendance stores 0 instead of dividing.
            if (Attendance > 0)
            {
                Target = Convert.ToDouble(Revenue) / Convert.ToDouble(Attendance);
            }
            else
            {
                Target = 0;
            }

            // The counters restart from zero so that repeated saves recount rather than add to
            // earlier totals.
            TakenPhotos = 0;
            PrintedPhotos = 0;
            ExportedPhotos = 0;
            foreach (EventPhotoAcquisition acq in this.Event.PhotoAcquisitions)
            {
                // CreatedOn.Date is midnight of the acquisition day, so this matches only when
                // Date itself holds no time part.
                if (acq.CreatedOn.Date == this.Date)
                {
                    TakenPhotos += acq.Photos.Count;
                }
            }

            // The totals are read through a fresh Session, so only rows already in the database
            // count. CASE maps NULL quantities to 0, and when no rows match, SUM yields NULL,
            // which QueryInt32 turns into 0.
            using (Session session = new Session())
            {
                DateTime dt = this.Date.Date;

                PrintedPhotos = QueryInt32(session, String.Format(
                    "SELECT SUM(CASE WHEN Quantity IS NULL THEN 0 ELSE Quantity END) FROM EventPhotoStats WHERE EventOid = {0} AND Year = {1} AND Month = {2} AND Day = {3}",
                    this.Event.Oid, dt.Year, dt.Month, dt.Day));

                ExportedPhotos = QueryInt32(session, String.Format(
                    "SELECT SUM(CASE WHEN ExportedQuantity IS NULL THEN 0 ELSE ExportedQuantity END) FROM EventPhotoStats WHERE EventOid = {0} AND Year = {1} AND Month = {2} AND Day = {3}",
                    this.Event.Oid, dt.Year, dt.Month, dt.Day));
            }
        }

        /// <summary>
        /// Returns the scalar only when it arrives boxed as int; null, DBNull or any other numeric
        /// type such as long gives 0.
        /// </summary>
        private int QueryInt32(Session session, string sql)
        {
            object value = session.ExecuteScalar(sql);
            if (value is int)
            {
                return (int) value;
            }
            else
            {
                return 0;
            }
        }
	}
}
