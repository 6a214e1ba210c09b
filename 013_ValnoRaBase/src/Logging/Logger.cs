/*
 * Formats log calls into a single line and passes it to the subclass writer, collapsing
 * consecutive repeats. Every public overload ends in Log, which uses the error flag and
 * LoggerInformation to decide whether anything is written.
 */
namespace ValnoRa.Base.Logging
{
    using System;
    using System.Text;

    public abstract class Logger
    {
        /// <summary>
        /// Shared by error and info lines, so a repeat is detected across both kinds.
        /// </summary>
        private string lastLoggedLine;

        protected Logger()
        {
        }

        protected abstract void LogInternal(string message, bool isError);

        public LoggerInformation LoggerInformation { get; set; }

        public void Error(Exception exception)
        {
            this.Error("Eccezione", null, exception);
        }

        public void Error(string message, Exception exception)
        {
            this.Error(message, null, exception);
        }

        public void Error(string message, LogParams logParams = null, Exception exception = null)
        {
            this.Log(message, logParams, exception, true);
        }

        public void Info(string message, Exception exception)
        {
            this.Info(message, null, exception);
        }

        public void Info(string message, LogParams logParams = null, Exception exception = null)
        {
            this.Log(message, logParams, exception, false);
        }

        public void Info(string message, params object[] values)
        {
            // The values are merged by string.Format, so the placeholders in message must match
            // the supplied arguments or Format throws.
            this.Log(string.Format(message, values), null, null, false);
        }

        private void Log(string message, LogParams logParams, Exception exception, bool isError)
        {
            // Errors are always written, but info lines are written only when LoggerInformation is
            // NonAdvance.
            if ((this.LoggerInformation == LoggerInformation.NonAdvance) || isError)
            {
                StringBuilder builder = new StringBuilder();
                builder.Append(message);
                if (logParams != null)
                {
                    builder.Append(" [" + logParams.ToString() + "]");
                }
                if (exception != null)
                {
                    builder.Append(" => " + exception.ToString());
                }
                string str = builder.ToString();
                // A line equal to the previous one is written as a single asterisk and
                // lastLoggedLine stays the same, so a run of repeats gives one full line followed
                // by asterisks.
                if (str == this.lastLoggedLine)
                {
                    this.LogInternal("*", isError);
                }
                else
                {
                    this.LogInternal(str, isError);
                    this.lastLoggedLine = str;
                }
            }
        }
    }
}
