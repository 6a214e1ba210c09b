using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    /// <summary>
    /// The queue of jobs waiting for a printer, kept in a file. A printed front of a duplex sheet
    /// is remembered while its back waits, so it can be queued again when a duplex printer falls
    /// in error and the half-printed sheet is lost.
    /// </summary>
    public class JobsManager
    {
        private readonly string file;
        private readonly StoredList<OrderJob> jobs;
        private readonly Dictionary<string, OrderJob> printedFrontsByBackId = new Dictionary<string, OrderJob>();

        public JobsManager(string file)
        {
            this.file = file;
            jobs = File.Exists(file) ? new StoredList<OrderJob>(file) : new StoredList<OrderJob>();
        }

        public void AddJobs(IEnumerable<OrderJob> newJobs)
        {
            lock (jobs)
            {
                jobs.Object.AddRange(newJobs);
                jobs.SaveTo(file);
            }
        }

        public void EnsureResendFrontJobs()
        {
            lock (jobs)
            {
                foreach (var pair in printedFrontsByBackId.ToList())
                {
                    var back = jobs.Object.FirstOrDefault(x => x.Id == pair.Key);
                    if (back != null)
                    {
                        jobs.Object.Insert(jobs.Object.IndexOf(back), pair.Value);
                    }
                    printedFrontsByBackId.Remove(pair.Key);
                }
                jobs.SaveTo(file);
            }
        }

        public List<OrderJob> GetJobs()
        {
            lock (jobs)
            {
                return jobs.Object.ToList();
            }
        }

        public void RegisterPrintedJobs(List<string> printedJobIds)
        {
            lock (jobs)
            {
                foreach (var id in printedJobIds)
                {
                    var job = jobs.Object.FirstOrDefault(x => x.Id == id);
                    if (job == null)
                    {
                        continue;
                    }
                    var index = jobs.Object.IndexOf(job);
                    jobs.Object.RemoveAt(index);
                    printedFrontsByBackId.Remove(id);
                    if (job.IsDuplex && job.IsFront && index < jobs.Object.Count && !jobs.Object[index].IsFront && jobs.Object[index].ItemId == job.ItemId)
                    {
                        printedFrontsByBackId[jobs.Object[index].Id] = job;
                    }
                }
                jobs.SaveTo(file);
            }
        }

        public void RemoveAll()
        {
            lock (jobs)
            {
                jobs.Object.Clear();
                printedFrontsByBackId.Clear();
                jobs.SaveTo(file);
            }
        }
    }
}
