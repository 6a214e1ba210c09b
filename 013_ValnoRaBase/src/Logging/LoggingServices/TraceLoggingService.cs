using System;
using System.Diagnostics;

namespace ValnoRa.Base.Logging.LoggingServices
{
    /// <summary>
    /// The default logging service: every line goes to System.Diagnostics.Trace with the time and
    /// the logger name.
    /// </summary>
    public class TraceLoggingService : ILoggingService
    {
        public Logger GetLogger(string name)
        {
            return new TraceLogger(name);
        }
    }

    class TraceLogger : Logger
    {
        private readonly string name;

        public TraceLogger(string name)
        {
            this.name = name;
        }

        protected override void LogInternal(string message, bool isError)
        {
            Trace.WriteLine(string.Format("{0:u} {1} [{2}] {3}", DateTime.Now, isError ? "ERROR" : "INFO", name, message));
        }
    }
}
