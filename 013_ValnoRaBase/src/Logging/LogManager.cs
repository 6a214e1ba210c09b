using System;
using ValnoRa.Base.Logging.LoggingServices;

namespace ValnoRa.Base.Logging
{
    /// <summary>
    /// Hands out loggers from the ILoggingService registered in the ServiceManager.
    /// </summary>
    public static class LogManager
    {
        public static Logger GenericLogger
        {
            get { return GetLogger("Generic"); }
        }

        /// <summary>
        /// The owner names the logger: a string is the name itself, a Type or any other object
        /// gives its type name. InformationsAndErrors is the plain level, on which Logger writes
        /// informations too (NonAdvance); on the other levels it writes errors only.
        /// </summary>
        public static Logger GetLogger(object owner, LoggerInformation loggerInformation = LoggerInformation.InformationsAndErrors)
        {
            string name = owner as string ?? ((owner as Type) ?? owner.GetType()).Name;
            var logger = ServiceManager.GetService<ILoggingService>().GetLogger(name);
            logger.LoggerInformation = loggerInformation == LoggerInformation.InformationsAndErrors ? LoggerInformation.NonAdvance : loggerInformation;
            return logger;
        }

        public static Logger GetNullLogger()
        {
            return new NullLoggingService().GetLogger(null);
        }
    }
}
