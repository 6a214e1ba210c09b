/*
 * Records how one job run ended: cancelled, failed with an exception, or completed with an
 * optional JobResult, and reports that outcome to a logger. Succedeed is true only when the run
 * was neither cancelled nor threw.
 */
using System;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Jobs
{
    public class JobExecution
    {
        public JobExecution(bool cancelled, Exception thrownException, JobResult result)
        {
            Cancelled = cancelled;
            ThrownException = thrownException;
            Result = result;
        }

        public bool Cancelled { get; private set; }
        public JobResult Result { get; private set; }

        public bool Succedeed
        {
            get { return !Cancelled && ThrownException == null; }
        }

        public Exception ThrownException { get; private set; }

        /// <summary>
        /// Cancellation is checked first, so a cancelled run that also stored an exception logs
        /// only the cancellation; the result is dumped only on success and only when present.
        /// </summary>
        public void DumpToLog(Logger logger)
        {
            if (Cancelled)
                logger.Info("Il job è stato annullato");
            else if (ThrownException != null)
                logger.Error("Il job ha generato un'eccezione", ThrownException);
            else
            {
                logger.Info("Il job è stato eseguito correttamente");
                if (Result != null)
                {
                    logger.Info("Risultato =>");
                    Result.DumpToLog(logger);
                }
            }
        }

        public T CastJobResult<T>() where T : JobResult
        {
            return (T) Result;
        }
    }
}
