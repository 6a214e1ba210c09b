/*
 * Groups one print job: its id, its order id, the printer handle and printer id it runs on, and
 * the PrintInfo requests added to its list. Identity fields are fixed at construction; Status
 * starts Open and stays settable.
 */
using System.Collections.Generic;
using ValnoRa.DiLand.Interfaces;

namespace Epson_A
{
    class JobInfo
    {
        public JobInfo(int ph, uint jobId, string orderId, string printerId)
        {
            PrinterHandler = ph;
            Id = jobId;
            OrderId = orderId;
            PrinterId = printerId;
            PrintRequests = new List<PrintInfo>();
            Status = JobInfoStatus.Open;
        }

        public uint Id { get; private set; }

        public string OrderId { get; private set; }

        public int PrinterHandler { get; private set; }

        public string PrinterId { get; private set; }

        public List<PrintInfo> PrintRequests { get; private set; }

        public JobInfoStatus Status { get; set; }
    }
}
