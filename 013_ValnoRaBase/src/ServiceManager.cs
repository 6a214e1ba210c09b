using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Imaging.ImageEffectServices;
using ValnoRa.Base.Imaging.ImagingServices;
using ValnoRa.Base.Logging.LoggingServices;
using ValnoRa.Base.Services.TempPathProvision;

namespace ValnoRa.Base
{
    /// <summary>
    /// Registry of the application's services, looked up by the interface they implement. The
    /// service added last wins. A service asked for and never added is the desktop default,
    /// created at the first request, so one that needs WPF is made only when it is used.
    /// </summary>
    public static class ServiceManager
    {
        private static readonly Dictionary<Type, Func<object>> defaults = new Dictionary<Type, Func<object>>
        {
            { typeof(ILoggingService), () => new TraceLoggingService() },
            { typeof(ITempPathProvisionService), () => new SystemTempPathProvisionService() },
            { typeof(IImagingService), () => new WindowsImagingService() },
            { typeof(IImageEffectService), () => new NullImageEffectService() }
        };

        private static readonly List<object> services = new List<object>();

        public static void AddService(object service)
        {
            lock (services)
            {
                services.Insert(0, service);
            }
        }

        /// <summary>
        /// Returns null when no service implements T and T has no default.
        /// </summary>
        public static T GetService<T>() where T : class
        {
            lock (services)
            {
                var service = services.OfType<T>().FirstOrDefault();
                Func<object> createDefault;
                if (service == null && defaults.TryGetValue(typeof(T), out createDefault))
                {
                    service = (T)createDefault();
                    services.Add(service);
                }
                return service;
            }
        }
    }
}
