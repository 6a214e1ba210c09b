/*
 * Customer monitor screen of the order flow. When its NewOrder command fires, it starts a new
 * event-photos order task. On load, it asks the view state's customer monitor to show its
 * slideshow.
 */
using System.Windows;
using System.Windows.Controls;

using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.WindowsApp.Utils;
using Microsoft.Win32;

using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class CustomerMonitorView : OrderViewBase
    {
        static CustomerMonitorView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomerMonitorView), new FrameworkPropertyMetadata(typeof(CustomerMonitorView)));
        }

        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            r.Register("NewOrder", this.NewOrder);
        }

        private void NewOrder()
        {
            ViewNavigator.StartTask(new CreateEventPhotosOrderViewTask(), false, true);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            
            try
            {
                // Any exception from reaching or starting the slideshow is swallowed, so a failing
                // monitor does not stop the view from loading.
                ViewNavigator.ViewState.GetCustomerMonitor().ShowSlideshow();
            }
            catch
            {
            }
        }
    }
}
