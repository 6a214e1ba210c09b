/*
 * Logging service whose loggers discard every message; GetLogger ignores the name and returns a
 * new NullLogger on each call.
 */
namespace ValnoRa.Base.Logging.LoggingServices
{
    public class NullLoggingService : ILoggingService
    {
        #region ILoggingService Members

        public Logger GetLogger(string name)
        {
            return new NullLogger();
        }

        #endregion
    }

    class NullLogger : Logger
    {
        protected override void LogInternal(string message, bool isError)
        {
        }
    }
}
