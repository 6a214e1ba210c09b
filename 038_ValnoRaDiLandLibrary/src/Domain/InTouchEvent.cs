/*
 * Records kiosk activity as stored rows whose Details column holds a serialized property bag, then
 * lets a caller fetch unsent rows and later purge them. AddOrderEvent and AddStartKioskSoftware
 * fill a Props object and pass it to AddEvent, which stamps kiosk, type and time fields and
 * commits the row in its own unit of work. GetEventsToUpload returns unsent rows oldest first in
 * the caller's session, while Purge deletes uploaded or old rows separately. No event is stored
 * while the kiosk code setting is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.Domain
{
    public class InTouchEvent : DomainObject
    {

        #region Constructor

        public InTouchEvent(Session session): base(session) {}

        #endregion


        #region Properties

        /// <summary>
        /// Size(-1) gives Details an unlimited-length column, since it stores the whole serialized
        /// props text.
        /// </summary>
        [Size(-1)]
        public String Details {
            get { return GetPropertyValue<String>("Details"); }
            set { SetPropertyValue<String>("Details", value); }
        }

        /// <summary>
        /// Read by GetEventsToUpload (false selects rows to send) and Purge (true makes a row
        /// deletable).
        /// </summary>
        public Boolean Uploaded
        {
            get { return GetPropertyValue<Boolean>("Uploaded"); }
            set { SetPropertyValue<Boolean>("Uploaded", value); }
        }

        #endregion


        #region Public Static Operations

        public static void AddEvent(InTouchEventType type, Props props)
        {
            var inTouchKioskCode = GetInTouchKioskCode();

            // Returns before any database work, leaving the caller's props untouched.
            if (String.IsNullOrEmpty(inTouchKioskCode)) 
                return;

            // These keys are written into the caller's Props, replacing any entries with the same
            // names.
            props.SetProperty("KioskCode", inTouchKioskCode);
            props.SetProperty("MacAddress", "00:33:66:44");
            props.SetProperty("EventType", (Int32) type);
            props.SetProperty("EventDate", DateTime.Now);

            using (var uow = new UnitOfWork())
            {
                // The constructor attaches the new object to uow, so CommitChanges saves it even
                // though the variable is never read again.
                var inTouchEvent = new InTouchEvent(uow) { Details = props.ToString() };
                uow.CommitChanges();
            }
        }


        public static void AddOrderEvent(Order order)
        {
            var props = new Props();
            var serviceFee = order.GetServiceFee();

            // One props object is reused; every key is overwritten for each line before AddEvent
            // serializes it, so each event carries only its own line. An order with no lines adds
            // no events.
            foreach (var line in order.Lines)  
            {
                var lineNameComponents = String.Empty;  
                if (line.Product != null)
                {
                    lineNameComponents = line.Product.Name; 
                    if (line.PaperType != PaperType.Undefined) 
                        lineNameComponents = lineNameComponents + " " + line.PaperType;
                }

                props.SetProperty("ProductKey", lineNameComponents);
                props.SetProperty("OrderDuration", Convert.ToInt32(order.OperationDuration.TotalSeconds));
                props.SetProperty("ProductQuantity", line.GetOrderLineSummary("it").Sum(x => x.Quantity));
                props.SetProperty("ProductFormat", lineNameComponents);
                props.SetProperty("MediaInput", order.MediaInput);
                // OutputProfileChannel is dereferenced only when Product is set.
                props.SetProperty("DeviceOutput", line.Product != null ? line.OutputProfileChannel.OutputProfile.Name : "Undefined");
                props.SetProperty("TotalPrice", line.Price + serviceFee);

                props.SetProperty("Payment", String.Empty);
                props.SetProperty("UserEquipment", String.Empty);
                props.SetProperty("UserCameraModel", String.Empty);
                props.SetProperty("UserCardSize", String.Empty);
                props.SetProperty("LastPageVisit", String.Empty);
                props.SetProperty("PrintImagesOnTotal", String.Empty);

                AddEvent(InTouchEventType.Order, props);
                // The service fee counts toward the first line's TotalPrice only; with a fee of 2
                // and line prices 10 and 5, the events show 12 and 5.
                serviceFee = 0;
            }

        }


        public static void AddStartKioskSoftware()
        {
            var props = new Props();
            AddEvent(InTouchEventType.StartKioskSoftware, props);
        }


        public static ICollection<InTouchEvent> GetEventsToUpload(Session session)
        {
            var queryable = new XPQuery<InTouchEvent>(session);
            var result = queryable.Where(inTouchEvent => inTouchEvent.Uploaded == false)
                .OrderBy(inTouchEvent => inTouchEvent.CreatedOn);
            
            // ToList runs the query now and returns a materialized list bound to the caller's
            // session.
            return result.ToList();
        }


        public static void Purge()
        {
            using (var work = new UnitOfWork())
            {
                var queryable = new XPQuery<InTouchEvent>(work);
                // A row matching either test is deleted, so an unsent row older than 60 days is
                // removed as well.
                var eventsToPurge = queryable.Where(inTouchEvent => inTouchEvent.Uploaded == true 
                    || inTouchEvent.CreatedOn < DateTime.Now - TimeSpan.FromDays(60));
                
                work.Delete(eventsToPurge.ToList());
                work.CommitChanges();
            }
        }

        #endregion


        #region Private Static Operations

        private static String GetInTouchKioskCode()
        {
            return Settings.GetSettings().InTouchKioskCode;
        }

        #endregion


    }
}
