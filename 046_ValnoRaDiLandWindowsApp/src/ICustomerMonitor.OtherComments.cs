/*
 * Contract for the customer-facing display: its size and virtual flag, plus ways to show an
 * element, an event photo or a slideshow.
 */
using System.Windows;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.WindowsApp
{
    public interface ICustomerMonitor
    {
        bool IsVirtual { get; }
        int MonitorHeight { get; }
        int MonitorWidth { get; }
        void ShowElement(FrameworkElement content);
        void ShowElement2(FrameworkElement content);
        void ShowEventPhoto(EventPhoto photo);
        void ShowSlideshow();
    }
}
