/*
 * Wraps the telemetry service client: Initialize creates it from the IServiceTelemetryEndPoint
 * configuration, and Ping, Pause and Resume forward to the service only after that succeeded.
 * Exceptions from the remote calls are not caught here and reach the caller.
 */
namespace SelbeDor.Model
{
    using System.ServiceModel;

    //----------------------------------------------------------------------------
    // Model which manage the time restrictions with telemetry services
    //----------------------------------------------------------------------------
    public class ModelTelemetry : IModelTelemetry, IModelBase
    {
        //----------------------------------------------------------------------------
        // Is the service client initialized ?
        //----------------------------------------------------------------------------
        private bool Initialized 
        { 
            // Set only by Initialize; while false, Pause and Resume do nothing and Ping returns
            // false.
            get ; 
            set ; 
        }

        //----------------------------------------------------------------------------
        // Service client
        //----------------------------------------------------------------------------
        public ServiceTelemetryContractClient Service 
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
            if(Initialized)
                return Service.Ping() ;

            return false;
        }

        //----------------------------------------------------------------------------
        // Pause the decounting
        //----------------------------------------------------------------------------
        public void Pause()
        {
            // Before Initialize this call does nothing and gives no sign that the service was not
            // reached.
            if(Initialized)
                Service.Pause();
        }

        //----------------------------------------------------------------------------
        // Resume the decounting
        //----------------------------------------------------------------------------
        public void Resume()
        {
            if(Initialized)
                Service.Resume();
        }

        //----------------------------------------------------------------------------
        // Initialization of client service connection
        //----------------------------------------------------------------------------
        private bool InitializeConnection()
        {
            try
            {
                // Only the client object is built here; an unreachable service shows up on the
                // first Ping, Pause or Resume.
                Service = new ServiceTelemetryContractClient("IServiceTelemetryEndPoint");
                return true;
            }
            catch 
            {
                return false;
            }
        }
    }
}
