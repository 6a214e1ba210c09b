/*
 * ProxyManager builds a Proxies bundle of web service client proxies for callers. Each call
 * creates fresh proxy instances and attaches the caller's user name and password to the DiLand and
 * Activation proxies. It then sets fixed addresses on three proxies and uses reflection to swap a
 * localhost prefix in the URLs of four others. Proxies only carries the results, and its internal
 * constructor and setters leave it read-only outside this assembly.
 */
#pragma warning disable 1591

namespace ValnoRa.DiLand.WebReferences
{
    using System.Collections.Generic;
    using System.Reflection;
    using ValnoRa.DiLand.WebReferences.DiLandServiceProxy;
    using ValnoRa.DiLand.WebReferences.PMIServiceProxy;
    using ValnoRa.DiLand.WebReferences.RemoteServiceProxy;
    using ValnoRa.DiLand.WebReferences.QualanexWholesaleLabProxy;
    using ValnoRa.DiLand.WebReferences.StorageServiceProxy;
    using ValnoRa.DiLand.WebReferences.UpdateServiceProxy;

    public static class ProxyManager
    {
        /// <summary>
        /// A public static mutable field that is read on every GetProxies call, so changing it
        /// affects only proxies built after the change.
        /// </summary>
        public static string RemoteServiceUrl = "http://dilandweb2.example/DiLandStatsWeb/WebServices/RemoteService.asmx";

        public static Proxies GetProxies()
        {
            // Passes null for both credentials, so the two SecurityInfo objects carry a null user
            // name and a null password.
            return GetProxies(null, null);
        }

        public static Proxies GetProxies(string userName, string password)
        {
            // Collects only the proxies whose URLs get the host rewrite below. It is typed as
            // object so that one reflection loop can handle the unrelated proxy types.
            var list = new List<object>();
            var proxies = new Proxies
            {
                DiLifeService = new ValnoRa.DiLand.WebReferences.DiLifeServiceProxy.DiLifeService(),
                DiLandService = new ValnoRa.DiLand.WebReferences.DiLandServiceProxy.DiLandService
                {
                    SecurityInfoValue = new ValnoRa.DiLand.WebReferences.DiLandServiceProxy.SecurityInfo
                    {
                        UserName = userName,
                        Password = password
                    }
                },
                UpdateService = new UpdateService(),
                StorageService = new StorageService(),
                ActivationService = new ValnoRa.DiLand.WebReferences.ActivationServiceProxy.ActivationService
                {
                    SecurityInfoValue = new ValnoRa.DiLand.WebReferences.ActivationServiceProxy.SecurityInfo
                    { 
                        UserName = userName,
                        Password = password
                    }
                },
                PMIService = new ValnoRa.DiLand.WebReferences.PMIServiceProxy.PMIService(),
                RemoteService = new ValnoRa.DiLand.WebReferences.RemoteServiceProxy.RemoteService(),
                QualanexWholesaleLabService = new ValnoRa.DiLand.WebReferences.QualanexWholesaleLabProxy.QualanexWholesaleLabService()
            };

            // These three addresses are assigned outright and replace whatever URL the proxy was
            // constructed with. DiLifeService gets neither an assignment here nor the rewrite
            // below.
            proxies.PMIService.Url = "http://dilandweb.example/PMILab/WebServices/PMIService.asmx";
            proxies.QualanexWholesaleLabService.Url = "http://orders.lab-partner.example/QualanexWholesaleLab/WebServices/QualanexWholesaleLabService.asmx";
            proxies.RemoteService.Url = RemoteServiceUrl;

            list.Add(proxies.DiLandService);
            list.Add(proxies.UpdateService);
            list.Add(proxies.StorageService);
            list.Add(proxies.ActivationService);

            foreach (var service in list)
            {
                var type = service.GetType();
                var prop = type.GetProperty("Url");
                if (prop != null)
                {
                    var url = prop.GetValue(service, null) as string;
                    var newUrl = url.Replace("http://localhost:55000/ValnoRa.DiLand.Web", "http://dilandweb.example");
                    prop.SetValue(service, newUrl, null);
                }
            }

            return proxies;
        }
    }

    /// <summary>
    /// Holds the proxies built by one GetProxies call. Instances are not shared between calls, so
    /// each caller owns its own set.
    /// </summary>
    public class Proxies
    {
        internal Proxies()
        {
        }

        public ValnoRa.DiLand.WebReferences.ActivationServiceProxy.ActivationService ActivationService
        {
            get;
            internal set;
        }

        public ValnoRa.DiLand.WebReferences.DiLandServiceProxy.DiLandService DiLandService
        {
            get;
            internal set;
        }

        public ValnoRa.DiLand.WebReferences.DiLifeServiceProxy.DiLifeService DiLifeService
        {
            get;
            internal set;
        }

        public ValnoRa.DiLand.WebReferences.PMIServiceProxy.PMIService PMIService
        {
            get;
            internal set;
        }

        public ValnoRa.DiLand.WebReferences.RemoteServiceProxy.RemoteService RemoteService
        {
            get;
            internal set;
        }

        public ValnoRa.DiLand.WebReferences.QualanexWholesaleLabProxy.QualanexWholesaleLabService QualanexWholesaleLabService
        {
            get;
            internal set;
        }

        public ValnoRa.DiLand.WebReferences.StorageServiceProxy.StorageService StorageService
        {
            get;
            internal set;
        }

        public ValnoRa.DiLand.WebReferences.UpdateServiceProxy.UpdateService UpdateService
        {
            get;
            internal set;
        }
    }
}
