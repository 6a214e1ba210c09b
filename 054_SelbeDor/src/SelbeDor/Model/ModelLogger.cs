/*
 * Wraps the logger service client in a lazily created singleton that other models reach through
 * Instance. Initialize builds the client from the IServiceLoggerEndPoint configuration; until it
 * succeeds, Write does nothing and Ping returns false. Write swallows every exception so that
 * logging never breaks the calling model.
 */
namespace SelbeDor.Model
{
    using System.ServiceModel;

    //----------------------------------------------------------------------------
    // Model which manage the logger with logger services
    //----------------------------------------------------------------------------
    public class ModelLogger : IModelLogger, IModelBase
    {
        //----------------------------------------------------------------------------
        // Singleton
        //----------------------------------------------------------------------------
        private static ModelLogger m_instance=null ;
        /// <summary>
        /// The instance is created on first access; Initialize still has to be called once before
        /// anything is written.
        /// </summary>
        public static ModelLogger Instance
        {
            get
            {
                if(m_instance == null)
                    m_instance = new ModelLogger();

                return m_instance ;
            }
        }

        //----------------------------------------------------------------------------
        // Is the service client initialized ?
        //----------------------------------------------------------------------------
        private bool Initialized 
        { 
            // Set only by Initialize; guards Ping and Write so Service is never used before it
            // exists.
            get ; 
            set ; 
        }

        //----------------------------------------------------------------------------
        // Service client
        //----------------------------------------------------------------------------
        private ServiceLoggerClient Service 
        { 
            get ; 
            set ; 
        }

        //----------------------------------------------------------------------------
        // Initialization of model
        //----------------------------------------------------------------------------
        public bool Initialize()
        {
            // Calling this again builds a new client and replaces the previous one.
            Initialized = InitializeConnection();
            return Initialized;
        }

        public bool Ping()
        {
            // Exceptions from the remote Ping are not caught here and reach the caller.
            if(Initialized)
                return Service.Ping() ;

            return false;
        }

        //----------------------------------------------------------------------------
        // Write a log into log services
        //----------------------------------------------------------------------------
        public void Write(string sender, string message, ProxyServiceLogger.ELogCriticity criticity)
        {
            try
            {
                // Note that the service call takes criticity before message, unlike this method's
                // parameter order.
                if(Initialized)
                    Service.WriteLog(sender, criticity, message);
            }
            catch
            { }
        }

        //----------------------------------------------------------------------------
        // Initialization of client service connection
        //----------------------------------------------------------------------------
        private bool InitializeConnection()
        {
            try
            {
                // Only the client object is created here; failures to reach the service show up
                // later, inside Write or Ping.
                Service = new ServiceLoggerClient("IServiceLoggerEndPoint");
                return true;
            }
            catch 
            {
                return false;
            }
        }
    }
}
