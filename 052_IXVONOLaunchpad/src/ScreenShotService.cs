using System.Reflection;
using log4net;

namespace IXVONO.Launchpad
{
    /// <summary>
    /// Singleton that App shuts down before it ends on an unhandled error. Nothing in the
    /// launchpad starts a capture, so shutting down only records that it happened.
    /// </summary>
    class ScreenShotService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ScreenShotService instance = new ScreenShotService();

        public static ScreenShotService Instance
        {
            get { return instance; }
        }

        public void Shutdown()
        {
            log.Info("ScreenShotService shut down");
        }
    }
}
