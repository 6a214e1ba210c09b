using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.DiLand.Interfaces;

namespace ValnoRa.DiLand.Library.PrinterDrivers.MitsubishiCPUSBXPM
{
    /// <summary>
    /// The photos a Mitsubishi SDK driver has sent, by the job id it gave the SDK, and those the
    /// SDK's print callback has reported printed; the CP-M1 driver keeps its jobs here too.
    /// </summary>
    internal class SentJobs
    {
        private readonly HashSet<string> printedJobs = new HashSet<string>();
        private readonly Dictionary<string, int> sentJobs = new Dictionary<string, int>();
        private readonly object syncObject = new object();
        private int jobCounter = 1;

        /// <summary>
        /// The SDK callback's report: the job sent under nJid is printed when there is no error.
        /// </summary>
        public void Printed(uint dwErr, int nJid)
        {
            if (dwErr == 0)
            {
                lock (syncObject)
                {
                    foreach (var pair in sentJobs.Where(x => x.Value == nJid))
                        printedJobs.Add(pair.Key);
                }
            }
        }

        /// <summary>
        /// Marks the jobs reported printed, and gives the first new job, or null.
        /// </summary>
        public PrinterDriverJob Next(IList<PrinterDriverJob> jobs)
        {
            lock (syncObject)
            {
                foreach (var job in jobs.Where(x => printedJobs.Contains(x.JobId)))
                    job.Status = PrinterDriverJobStatus.Printed;
            }
            return jobs.FirstOrDefault(x => x.Status == PrinterDriverJobStatus.Waiting);
        }

        /// <summary>
        /// Sends the job under a new SDK job id; once send takes it, it is printing.
        /// </summary>
        public void Send(PrinterDriverJob job, Func<int, bool> send)
        {
            int nJid = jobCounter++;
            if (send(nJid))
            {
                job.Status = PrinterDriverJobStatus.Printing;
                lock (syncObject)
                {
                    sentJobs[job.JobId] = nJid;
                }
            }
        }
    }
}
