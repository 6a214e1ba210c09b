/*
 * Wraps the services controller's status client. Initialize creates the client from the
 * IServiceStatusEndPoint configuration; ReloadAllServices and IsServiceLoaded act only after that
 * succeeded, and both swallow exceptions so a failing controller never reaches the caller.
 * IsServiceLoaded writes each step to ModelLogger.
 */
namespace SelbeDor.Model
{
    using System;
    using LanleDor;
    using ProxyServiceLogger;

    //----------------------------------------------------------------------------
    // Model which manage the services controller.
    //----------------------------------------------------------------------------
    public class ModelServicesController : IModelServicesController, IModelBase
    {
        //----------------------------------------------------------------------------
        // private
        //----------------------------------------------------------------------------
        private bool Initialized 
        { 
            // Set by Initialize; guards the calls that use Service.
            get ; 
            set ; 
        }

        //----------------------------------------------------------------------------
        // service controller client
        //----------------------------------------------------------------------------
        public ServiceStatusClient Service 
        { 
            get ; 
            set ; 
        }

        //----------------------------------------------------------------------------
        // Initialize the service controller model
        //----------------------------------------------------------------------------
        public bool Initialize()
        {
            // This log goes through ModelLogger, so it is written only if ModelLogger was
            // initialized first.
            ModelLogger.Instance.Write("ModelServicesController", "Initialize", ELogCriticity.Message);
            Initialized = InitializeConnection();
            return Initialized;
        }

        //----------------------------------------------------------------------------
        // Ping the service controller
        //----------------------------------------------------------------------------
        public bool Ping()
        {
            // Returns true without contacting the controller.
            return true;
        }

        //----------------------------------------------------------------------------
        // Reload all services
        //----------------------------------------------------------------------------
        public void ReloadAllServices()
        {
            try
            {
                // Before Initialize this does nothing; remote failures are swallowed too.
                if (Initialized)
                {
                    Service.ReloadAllServices();
                }
            }
            catch
            { }
        }

        //----------------------------------------------------------------------------
        // Indicate if a services is loaded
        //----------------------------------------------------------------------------
        public bool IsServiceLoaded(Int32 serviceId)
        {
            try
            {
                // Every call writes a trace of its path to the logger: the request, whether the
                // client is initialized and the result.
                ModelLogger.Instance.Write("ModelServicesController", "IsServiceLoaded serviceId = " + serviceId.ToString(), ELogCriticity.Message);
                if (Initialized)
                {
                    ModelLogger.Instance.Write("ModelServicesController", "IsServiceLoaded Initialized is true", ELogCriticity.Message);
                    // Only the Active status counts as loaded; every other status gives false.
                    bool result = Service.GetModuleStatus(serviceId) == ProxyServicesController.EServiceStatus.Active;
                    ModelLogger.Instance.Write("ModelServicesController", "IsServiceLoaded return " + result.ToString(), ELogCriticity.Message);
                    return result;
                }
                // Reached only when the client was never initialized; the method then falls
                // through to false.
                ModelLogger.Instance.Write("ModelServicesController", "IsServiceLoaded Initialized is false", ELogCriticity.Message);
            }
            catch
            { }
            // Also reached when the remote call throws, so false can mean not active, not
            // initialized or unreachable.
            return false;
        }

        //----------------------------------------------------------------------------
        // Initialization of client service connection
        //----------------------------------------------------------------------------
        private bool InitializeConnection()
        {
            try
            {
                // Only the client object is created here; connection failures appear on the first
                // remote call.
                Service = new ServiceStatusClient("IServiceStatusEndPoint");
                return true;
            }
            catch 
            {
                return false;
            }
        }
    }
}
