using System;

namespace ValnoRa.Base.Jobs
{
    /// <summary>
    /// CheckStatus throws this on cancellation. ExecuteInternal does not record it as the run's
    /// exception, because the cancel flag is already set. If it is thrown while the flag is not
    /// set, it is recorded.
    /// </summary>
    public class JobCancelledException : Exception
    {
        #region costruttori

        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="JobCancelledException"/>
        /// </summary>
        public JobCancelledException()
            : 
        base()
        {
        }

        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="JobCancelledException"/>
        /// </summary>
        /// <param name="message">Messaggio dell'eccezione</param>
        public JobCancelledException(string message)
            : 
        base(message)
        {
        }

        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="JobCancelledException"/>
        /// </summary>
        /// <param name="message">Messaggio dell'eccezione</param>
        /// <param name="inner">Eccezione interna</param>
        public JobCancelledException(string message, Exception inner)
            : 
        base(message, inner)
        {
        }
        #endregion
    }
}
