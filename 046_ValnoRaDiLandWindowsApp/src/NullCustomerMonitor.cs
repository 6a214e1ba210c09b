/*
 * A do-nothing ICustomerMonitor that CustomerMonitorManager returns when no monitor matches an id,
 * so callers need no null checks.
 */
using System.Windows;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.WindowsApp
{
    public class NullCustomerMonitor : ICustomerMonitor
    {
        /// <summary>
        /// It reports itself as virtual with zero size, which lets callers tell it apart from a
        /// real screen.
        /// </summary>
        public bool IsVirtual
        {
            get { return true; }
        }

        public int MonitorHeight
        {
            get { return 0; }
        }

        public int MonitorWidth
        {
            get { return 0; }
        }

        public void ShowElement(FrameworkElement content)
        {
            //Nothing to do
        }

        public void ShowElement2(FrameworkElement content)
        {
            //Nothing to do
        }

        public void ShowEventPhoto(EventPhoto photo)
        {
            //Nothing to do
        }

        public void ShowSlideshow()
        { 
            //Nothing to do
        }
    }
}
