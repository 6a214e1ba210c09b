/*
 * Shown while the kiosk is out of order. It exposes a hotline and a machine name for binding, and
 * checks every 60 seconds whether the condition has cleared. The scheduler starts in the
 * constructor and stops on unload. Once the view state reports the kiosk as working again, the
 * view starts the kiosk service task on the UI thread.
 */
using System;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Controls;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Properties;
using ValnoRa.DiLand.WindowsApp;
using System.Windows;
using System.Windows.Threading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class OutOfOrderView : OrderViewBase
    {
        static OutOfOrderView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (OutOfOrderView), new FrameworkPropertyMetadata(typeof (OutOfOrderView)));
        }

        private readonly JobScheduler scheduler = new JobScheduler();

        public OutOfOrderView() : base(null)
        {
		    this.scheduler.ScheduleEvery(TimeSpan.FromSeconds(60), new RelayJob(this.VerifyOutOfOrder));
        }

        public string KisHotline
        {
            get { return DiLandApp.Core.Settings.KisHotline; }
        }

        public string KisMachineName
        {
            // Returns the Wi-Fi network name reported by LanleDor.
            get { return DiLandApp.Core.LanleDor.GetWifiNetworkName(); }
        }

        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            // Stopping here ends the polling, so the check does not keep running after the view is
            // gone.
            this.scheduler.Stop();
        }

        private void VerifyOutOfOrder()
        {
            var isOutOfOrder = this.ViewNavigator.ViewState.GetIsOutOfOrder();
            if (!isOutOfOrder)
            {
                // Dispatcher.Invoke runs the navigation on the view's UI thread, whatever thread
                // the job runs on.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.ViewNavigator.StartTask(new KioskServiceViewTask(), false, true);
                }));
            }
        }
    }
}
