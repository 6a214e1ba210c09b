namespace ValnoRa.DiLand.OrderCreation
{
    using Gecko;
    using System;
    using System.IO;

    /// <summary>
    /// Provides methods for Xpcom initialization (for Gecko).
    /// </summary>
    public static class XpcomHelper
    {
        /// <summary>
        /// Clears the browsing history and cookies of XUL runner.
        /// </summary>
        public static void ClearCache()
        {
            // Uses the XPCOM services, so call this after InitializeXpcom.
            Xpcom.GetService<nsIBrowserHistory>("@mozilla.org/browser/nav-history-service;1").RemoveAllPages();
            Xpcom.GetService<nsICookieManager>("@mozilla.org/cookiemanager;1").RemoveAll();
        }

        /// <summary>
        /// Initializes Xpcom.
        /// </summary>
        /// <remarks>Initializes Xpcom if it is not already initialized.</remarks>
        public static void InitializeXpcom()
        {
            // Xpcom.Initialize runs only once per process, because later calls skip it when Xpcom
            // is already initialized.
            if (!Xpcom.IsInitialized)
            {
                // Resolved against the application base directory rather than the working
                // directory, so it does not depend on how the kiosk was started.
                String startUpPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xulrunner");
                Xpcom.Initialize(startUpPath);
            }
        }
    }
}
