/*
 * Keeps one single-threaded JobProcessor per key, created on first use and added as a child
 * worker, so jobs sharing a key run in order while different keys run in parallel; a null or empty
 * key becomes the job type's name.
 */
using System.Collections.Generic;
using ValnoRa.Base.Workers;

namespace ValnoRa.Base.Jobs
{
    public class MultiJobProcessor : CompositeWorker
    {
        private readonly Dictionary<string, JobProcessor> processors = new Dictionary<string, JobProcessor>();

        public void Enqueue(string key, Job job)
        {
            if (string.IsNullOrEmpty(key))
                key = "Type:" + job.GetType().AssemblyQualifiedName;

            JobProcessor jp;
            if (!processors.TryGetValue(key, out jp))
            {
                jp = new JobProcessor();
                processors.Add(key, jp);
                AddWorker(jp);
            }

            jp.Enqueue(job);
        }
    }
}
