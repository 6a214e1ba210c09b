/*
 * Base for job outputs; DumpToLog writes nothing unless a subclass overrides it.
 */
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Jobs
{
    public abstract class JobResult
    {
        protected JobResult()
        {
        }

        public virtual void DumpToLog(Logger logger)
        {
        }
    }
}
